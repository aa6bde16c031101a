using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PELBETOR.Common
{
    public static class ClsAppRun
    {
        #region Name and path PELBETOR file
        internal const string m_NameAppLibary = "appLibary";
        private const string mainLibary = "HosMed.Core.dll";
        private const string m_DOWLOADCOMPLETED = "pelbetor_log_auto_download_completed.dat";

        // biến dev jan cry
        private static List<string> m_DevJanCry = new List<string>() { "DevExpress.", "CrystalDecisions.", "Janus." };

        internal static string BinPELBETOR
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "binPELBETOR"); }
        }

        /// <summary>
        /// ổ đĩa phát hành phiên bản mới (appSettings pathDrive trong file .config của file chạy), "" khi không đặt hoặc không có
        /// </summary>
        internal static string pathDriveConfig
        {
            get
            {
                var setting = ConfigurationManager.OpenExeConfiguration(Process.GetCurrentProcess().MainModule.FileName).AppSettings.Settings["pathDrive"];
                var pathDrive = setting == null ? "" : setting.Value;
                return Directory.Exists(pathDrive) ? pathDrive : "";
            }
        }

        public static int processIDExeRuning
        {
            get { return Process.GetCurrentProcess().Id; }
        }
        #endregion

        #region Phiên bản
        /// <summary>
        /// phiên bản của file, null khi không đọc được
        /// </summary>
        internal static Version getVersion(string pathFile)
        {
            try
            {
                return new Version(FileVersionInfo.GetVersionInfo(pathFile).ProductVersion);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// phiên bản HosMed.Core.dll mới nhất trong các thư mục phiên bản đã tải xong của dirApp, null khi không có
        /// </summary>
        /// <param name="dirApp"></param>
        /// <param name="dirMax">thư mục của phiên bản đó</param>
        internal static Version getMaxVersionComplete(string dirApp, out string dirMax)
        {
            dirMax = null;
            if (!Directory.Exists(dirApp)) return null;
            var max = Directory.GetDirectories(dirApp).Where(x => File.Exists(Path.Combine(x, m_DOWLOADCOMPLETED)))
                .Select(x => new { dir = x, version = getVersion(Path.Combine(x, mainLibary)) }).Where(x => x.version != null)
                .OrderBy(x => x.version).ThenBy(x => File.GetCreationTime(Path.Combine(x.dir, mainLibary)))
                .LastOrDefault();
            if (max == null) return null;
            dirMax = max.dir;
            return max.version;
        }
        #endregion

        #region Tải và cập nhật phiên bản
        /// <summary>
        /// chép lại các dll, exe dev jan cry của thư mục phiên bản mới nhất ra cạnh file chạy khi ở đó còn thiếu
        /// </summary>
        /// <param name="dirMax"></param>
        public static void copyRevertDevJanCry(string dirMax)
        {
            if ((dirMax ?? "") == "" || !Directory.Exists(dirMax)) return;
            var dirFileRun = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            foreach (var pathFile in Directory.GetFiles(dirMax, "*.*", SearchOption.TopDirectoryOnly))
            {
                var nameFile = Path.GetFileName(pathFile);
                var extension = Path.GetExtension(nameFile).ToLower();
                var pathFileRun = Path.Combine(dirFileRun, nameFile);
                if ((extension == ".dll" || extension == ".exe") && m_DevJanCry.Any(x => nameFile.StartsWith(x)) && !File.Exists(pathFileRun))
                {
                    File.Copy(pathFile, pathFileRun);
                }
            }
        }

        /// <summary>
        /// tải phiên bản mới nhất trên ổ đĩa về dirApp khi chưa có bản tải xong, file hoàn tất ghi sau cùng
        /// </summary>
        /// <param name="dirApp">thư mục app trong appLibary</param>
        /// <param name="pathDrive">null là ổ đĩa trong cấu hình</param>
        public static void downloadOnDrive(string dirApp, string pathDrive)
        {
            pathDrive = pathDrive ?? pathDriveConfig;
            var dirDriveApp = Path.Combine(pathDrive, Path.GetFileName(dirApp));
            if (pathDrive == "" || !Directory.Exists(dirDriveApp)) return;
            var dirDriveMax = Directory.GetDirectories(dirDriveApp, "*0000", SearchOption.TopDirectoryOnly).OrderBy(x => Path.GetFileName(x)).LastOrDefault();
            if (dirDriveMax == null) return;
            var dirVersion = Path.Combine(dirApp, Path.GetFileName(dirDriveMax));
            if (File.Exists(Path.Combine(dirVersion, m_DOWLOADCOMPLETED))) return;
            Directory.CreateDirectory(dirVersion);
            foreach (var pathFile in Directory.GetFiles(dirDriveMax).Where(x => Path.GetFileName(x) != m_DOWLOADCOMPLETED))
            {
                File.Copy(pathFile, Path.Combine(dirVersion, Path.GetFileName(pathFile)), true);
            }
            File.Create(Path.Combine(dirVersion, m_DOWLOADCOMPLETED)).Close();
        }

        /// <summary>
        /// sau khi đóng form chính: thay file chạy bằng file chạy của phiên bản mới hơn đã tải xong, khởi động lại khi restart
        /// </summary>
        /// <param name="dirApp">thư mục app trong appLibary</param>
        /// <param name="processID">tiến trình đang chạy</param>
        /// <param name="restart"></param>
        public static void updateNewVersionWhenCloseApplication(string dirApp, int processID, bool restart)
        {
            string dirMax;
            var versionMax = getMaxVersionComplete(dirApp, out dirMax);
            if (versionMax == null || versionMax <= typeof(ClsAppRun).Assembly.GetName().Version) return;
            var pathFileRun = Process.GetProcessById(processID).MainModule.FileName;
            var pathFileNew = Path.Combine(dirMax, Path.GetFileName(pathFileRun));
            if (!File.Exists(pathFileNew)) return;

            // file đang chạy không ghi đè được: đổi tên sang bên, bản đổi tên lần trước thì xóa
            var pathFileOld = pathFileRun + ".old";
            if (File.Exists(pathFileOld)) File.Delete(pathFileOld);
            File.Move(pathFileRun, pathFileOld);
            File.Copy(pathFileNew, pathFileRun);
            if (restart) Process.Start(new ProcessStartInfo(pathFileRun, processID.ToString()) { UseShellExecute = false });
        }
        #endregion
    }
}
