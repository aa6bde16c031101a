using System;
using System.IO;
using System.Reflection;

namespace PELBETOR.Common
{
    public static class ClsExtension
    {
        private const string m_NameLogFile = "pelbetor_log_exception.dat";

        /// <summary>
        /// ghi lỗi vào file log trong binPELBETOR
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="method">hàm bị lỗi</param>
        public static void toLogFile(this Exception ex, MethodBase method)
        {
            Directory.CreateDirectory(ClsAppRun.BinPELBETOR);
            File.AppendAllText(Path.Combine(ClsAppRun.BinPELBETOR, m_NameLogFile), string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}{3}{2}{2}",
                DateTime.Now, string.Join(".", method.DeclaringType.FullName, method.Name), Environment.NewLine, ex));
        }
    }
}
