using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PELBETOR.Common
{
    public static class ClsAppRunning
    {
        private const int m_WaitRestart = 15000;

        /// <summary>
        /// có tiến trình khác của chương trình đang chạy;
        /// khi được khởi động lại với id của tiến trình cũ thì chờ tiến trình đó đóng trước
        /// </summary>
        /// <returns></returns>
        public static bool AlreadyRunning()
        {
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                int processID;
                if (int.TryParse(arg, out processID))
                {
                    try
                    {
                        Process.GetProcessById(processID).WaitForExit(m_WaitRestart);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            var current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(Path.GetFileName(current.ProcessName)).Any(x => x.Id != current.Id);
        }
    }
}
