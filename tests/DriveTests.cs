using PELBETOR.Adapter.HosAdmin;
using PELBETOR.Common;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace HosMed.Tests
{
    public class DriveTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string m_Temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        [Fact]
        public void downloadOnDriveWritesMarkerLastAndFetchesOnce()
        {
            var drive = Path.Combine(m_Temp, "drive");
            Directory.CreateDirectory(Path.Combine(drive, "App.exe", "20261210_010000"));
            // Two versions on the drive; only the newest should reach dirApp, and the older one
            // must not appear.
            var dirDriveMax = Directory.CreateDirectory(Path.Combine(drive, "App.exe", "20261212_010000")).FullName;
            File.WriteAllText(Path.Combine(dirDriveMax, "HosMed.Core.dll"), "1");
            var dirApp = Path.Combine(m_Temp, "App.exe");
            var dirVersion = Path.Combine(dirApp, "20261212_010000");
            var marker = Path.Combine(dirVersion, "pelbetor_log_auto_download_completed.dat");

            // chép hỏng giữa chừng (đích là liên kết hỏng) thì không có file hoàn tất
            Directory.CreateDirectory(dirVersion);
            // A dangling link as the target makes the copy throw, and the marker must then be
            // missing.
            BundleApp.run("ln", "-s /nonexistent/HosMed.Core.dll " + Path.Combine(dirVersion, "HosMed.Core.dll"));
            Assert.ThrowsAny<IOException>(() => ClsAppRun.downloadOnDrive(dirApp, drive));
            Assert.False(File.Exists(marker));

            File.Delete(Path.Combine(dirVersion, "HosMed.Core.dll"));
            ClsAppRun.downloadOnDrive(dirApp, drive);
            Assert.True(File.Exists(marker));
            Assert.False(Directory.Exists(Path.Combine(dirApp, "20261210_010000")));

            // Once the marker exists the drive is not read again, so the file keeps "1".
            File.WriteAllText(Path.Combine(dirDriveMax, "HosMed.Core.dll"), "2");
            ClsAppRun.downloadOnDrive(dirApp, drive);
            Assert.Equal("1", File.ReadAllText(Path.Combine(dirVersion, "HosMed.Core.dll")));
        }

        [Fact]
        public void noDriveFetchesNothing()
        {
            var dirApp = Directory.CreateDirectory(Path.Combine(m_Temp, "App.exe")).FullName;
            ClsAppRun.downloadOnDrive(dirApp, null);
            ClsAppRun.downloadOnDrive(dirApp, Path.Combine(m_Temp, "missing"));
            // With nothing fetched, loadClient gives false and dirApp stays empty.
            Assert.False(AInstallModule.loadClient(Process.GetCurrentProcess().MainModule.FileName, dirApp));
            Assert.Empty(Directory.GetFileSystemEntries(dirApp));
        }
    }
}
