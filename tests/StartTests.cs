using System.IO;
using System.Linq;
using Xunit;

namespace HosMed.Tests
{
    /// <summary>
    /// Same collection as UpdateTests, so xUnit runs them one at a time; windows are counted by
    /// title across the whole screen.
    /// </summary>
    [Collection("bundle")]
    public class StartTests
    {
        /// <summary>
        /// Version 2.26.1211.01 matches the version folder 20261211_010000.
        /// </summary>
        private const string m_Title = "HospitalMedicine [v2.26.1211.01]";
        private const string m_DOWLOADCOMPLETED = "pelbetor_log_auto_download_completed.dat";

        [Fact]
        public void firstStartMovesLibaryThenBothStartsOpenMainWindow()
        {
            using (var app = new BundleApp("HosMedFirst.exe"))
            {
                // An older version folder that the first start must remove.
                var dirOld = Directory.CreateDirectory(Path.Combine(app.dirApp, "20261101_010000")).FullName;
                app.start();
                Assert.True(BundleApp.waitWindow(m_Title));
                var dirVersion = Path.Combine(app.dirApp, "20261211_010000");
                Assert.True(File.Exists(Path.Combine(dirVersion, "HosMed.Core.dll")) && File.Exists(Path.Combine(dirVersion, m_DOWLOADCOMPLETED)));
                // publicLibary sits two levels above dirApp, under binPELBETOR.
                Assert.True(File.Exists(Path.Combine(app.dirApp, "../../publicLibary/HosMed.Core.v.2.26.1211.1/HosMed.Core.dll")));
                Assert.False(Directory.Exists(dirOld));
                // After the first start only these three files stay beside the exe.
                Assert.Equal(new[] { "DevExpress.StandIn.dll", "HosMedFirst.exe", "HosMedFirst.exe.config" }, Directory.GetFiles(app.dir).Select(Path.GetFileName).OrderBy(x => x));
                app.stop();
                app.start();
                Assert.True(BundleApp.waitWindow(m_Title));
            }
        }

        [Fact]
        public void startWhileRunningEndsAtOnce()
        {
            using (var app = new BundleApp("HosMedTwice.exe"))
            {
                app.start();
                Assert.True(BundleApp.waitWindow(m_Title));
                // A second start must end within 10 s and leave one window.
                Assert.True(app.start().WaitForExit(10000));
                Assert.Equal(1, BundleApp.windows(m_Title));
            }
        }

        [Fact]
        public void startCopiesBackDevExpress()
        {
            using (var app = new BundleApp("HosMedDev.exe"))
            {
                var pathDev = Path.Combine(app.dir, "DevExpress.StandIn.dll");
                app.start();
                Assert.True(BundleApp.waitWindow(m_Title));
                app.stop();
                File.Delete(pathDev);
                app.start();
                Assert.True(BundleApp.waitWindow(m_Title));
                Assert.True(File.Exists(pathDev));
            }
        }

        [Fact]
        public void startLoadsOnlyCompleteVersion()
        {
            using (var app = new BundleApp("HosMedNext.exe"))
            {
                // A version folder without the completion marker is skipped; once the marker is
                // added, version 1212 opens.
                var dirNext = Directory.CreateDirectory(Path.Combine(app.dirApp, "next")).FullName;
                File.Copy(Path.Combine(BundleApp.root, "bin/next/HosMed.Core.dll"), Path.Combine(dirNext, "HosMed.Core.dll"));
                app.start();
                Assert.True(BundleApp.waitWindow(m_Title));
                app.stop();
                File.Create(Path.Combine(dirNext, m_DOWLOADCOMPLETED)).Close();
                app.start();
                Assert.True(BundleApp.waitWindow("HospitalMedicine [v2.26.1212.01]"));
            }
        }
    }
}
