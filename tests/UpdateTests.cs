using PELBETOR.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace HosMed.Tests
{
    [Collection("bundle")]
    public class UpdateTests
    {
        [Fact]
        public void yesRestartsIntoNewVersionFromDrive()
        {
            // Passed to BundleApp, which writes this path into the config as the drive.
            var drive = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var app = new BundleApp("HosMedUpdate.exe", drive))
            {
                // Drive layout is <drive>/<exe name>/<version folder>, with the exe renamed like
                // the bundle.
                var dirVersion = Directory.CreateDirectory(Path.Combine(drive, "HosMedUpdate.exe", "20261212_010000")).FullName;
                foreach (var file in Directory.GetFiles(Path.Combine(BundleApp.root, "bin/next")))
                {
                    File.Copy(file, Path.Combine(dirVersion, Path.GetFileName(file).Replace("HospitalMedicine.exe", "HosMedUpdate.exe")));
                }
                // localDatabase must already be in dirApp by the time the prompt shows.
                Directory.CreateDirectory(Path.Combine(drive, "HosMedUpdate.exe", "localDatabase"));
                File.WriteAllText(Path.Combine(drive, "HosMedUpdate.exe", "localDatabase", "local.db"), "db");

                var first = app.start();
                Assert.True(BundleApp.waitWindow("Yes"));
                Assert.True(File.Exists(Path.Combine(app.dirApp, "localDatabase", "local.db")));
                // Clicks 10,10 inside the first window named exactly Yes.
                BundleApp.run("sh", "-c \"xdotool mousemove --window $(xdotool search --name '^Yes$' | head -1) 10 10 click 1\"");
                Assert.True(first.WaitForExit(30000));
                // After exit the running exe has been replaced byte for byte by the drive's exe.
                Assert.True(File.ReadAllBytes(Path.Combine(dirVersion, "HosMedUpdate.exe")).SequenceEqual(File.ReadAllBytes(app.pathFileRun)));
                Assert.True(BundleApp.waitWindow("HospitalMedicine [v2.26.1212.01]"));
                Assert.True(Directory.Exists(Path.Combine(app.dirApp, "20261212_010000")));
                Assert.False(Directory.Exists(Path.Combine(app.dirApp, "20261211_010000")));
            }
            Directory.Delete(drive, true);
        }

        [Fact]
        public void closeKeepsExeWhenNewestIsRunningCore()
        {
            var dirApp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var dirVersion = Directory.CreateDirectory(Path.Combine(dirApp, "20261211_010000")).FullName;
            // The assembly holding ClsAppRun is placed as the newest HosMed.Core, so newest equals
            // the running core.
            File.Copy(typeof(ClsAppRun).Assembly.Location, Path.Combine(dirVersion, "HosMed.Core.dll"));
            File.Create(Path.Combine(dirVersion, "pelbetor_log_auto_download_completed.dat")).Close();
            File.WriteAllText(Path.Combine(dirVersion, "HosMedClose.exe"), "new");
            // phiên bản mới nhất là HosMed.Core đang chạy; tiến trình đang chạy là bản sao của sleep dưới tên file chạy
            var pathFileRun = Path.Combine(dirApp, "HosMedClose.exe");
            // A copy of sleep gives a live process under the exe's name for 30 s.
            File.Copy("/bin/sleep", pathFileRun);
            var process = Process.Start(new ProcessStartInfo(pathFileRun, "30") { UseShellExecute = false });
            try
            {
                ClsAppRun.updateNewVersionWhenCloseApplication(dirApp, process.Id, false);
            }
            finally
            {
                process.Kill();
            }
            // No .old file means the exe was left in place.
            Assert.False(File.Exists(pathFileRun + ".old"));
            Directory.Delete(dirApp, true);
        }
    }
}
