using PELBETOR.Common;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace HosMed.Tests
{
    public class LoaderTests
    {
        [Fact]
        public void setSystemSetsVietnameseFormats()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // setSystem is private static, so it is invoked by reflection; it changes the
                // thread cultures, which the finally restores.
                Assembly.Load("HospitalMedicine").GetType("HospitalMedicine.Program").GetMethod("setSystem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                // Short date is day/month/year: 11 December 2026 gives "11/12/2026".
                Assert.Equal("11/12/2026", new DateTime(2026, 12, 11).ToString("d"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void toLogFileAppendsMethodAndError()
        {
            new IOException("lỗi ổ đĩa").toLogFile(MethodBase.GetCurrentMethod());
            // This log is shared and appended to, so only containment is checked.
            var log = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "binPELBETOR", "pelbetor_log_exception.dat"));
            Assert.Contains("HosMed.Tests.LoaderTests.toLogFileAppendsMethodAndError" + Environment.NewLine + "System.IO.IOException: lỗi ổ đĩa", log);
        }
    }
}
