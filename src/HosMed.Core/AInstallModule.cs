using PELBETOR.Common;
using System.IO;

namespace PELBETOR.Adapter.HosAdmin
{
    public static class AInstallModule
    {
        private const string m_NameLocalDB = "localDatabase";

        /// <summary>
        /// tải localDatabase của chương trình trên ổ đĩa về dirLocalDB: chép file còn thiếu hoặc cũ hơn
        /// </summary>
        /// <param name="pathFileRun">file chạy</param>
        /// <param name="dirLocalDB"></param>
        /// <returns>false khi không có ổ đĩa hoặc không có gì cho chương trình</returns>
        public static bool loadClient(string pathFileRun, string dirLocalDB)
        {
            var pathDrive = ClsAppRun.pathDriveConfig;
            var dirDriveLocalDB = Path.Combine(pathDrive, Path.GetFileName(pathFileRun), m_NameLocalDB);
            if (pathDrive == "" || !Directory.Exists(dirDriveLocalDB)) return false;
            var lstFile = Directory.GetFiles(dirDriveLocalDB);
            foreach (var pathFile in lstFile)
            {
                var pathLocal = Path.Combine(dirLocalDB, Path.GetFileName(pathFile));
                if (!File.Exists(pathLocal) || File.GetLastWriteTimeUtc(pathLocal) < File.GetLastWriteTimeUtc(pathFile)) File.Copy(pathFile, pathLocal, true);
            }
            return lstFile.Length > 0;
        }
    }
}
