using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace HosMed.Tests
{
    /// <summary>
    /// bản sao của bundle out/ trong thư mục tạm, dưới tên file chạy riêng, khởi động như người dùng
    /// </summary>
    public class BundleApp : IDisposable
    {
        /// <summary>
        /// Four levels above the test binary folder; out/ and bin/next are read from here.
        /// </summary>
        public static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        public readonly string pathFileRun;
        public readonly string dirApp;
        private readonly List<Process> m_Started = new List<Process>();

        public BundleApp(string nameFileRun, string pathDrive = "")
        {
            pathFileRun = Path.Combine(dir, nameFileRun);
            // Deleted up front so every run starts with no local library, which the first-start
            // checks rely on.
            dirApp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "binPELBETOR", "appLibary", nameFileRun);
            if (Directory.Exists(dirApp)) Directory.Delete(dirApp, true);
            foreach (var file in Directory.GetFiles(Path.Combine(root, "out")))
            {
                // Only the exe name changes, so HospitalMedicine.exe.config arrives as
                // <name>.config, the file rewritten below.
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file).Replace("HospitalMedicine.exe", nameFileRun)));
            }
            // Every empty value attribute gets pathDrive; with the default "" the config stays as
            // shipped.
            File.WriteAllText(pathFileRun + ".config", File.ReadAllText(pathFileRun + ".config").Replace("value=\"\"", "value=\"" + pathDrive + "\""));
        }

        public Process start()
        {
            var process = Process.Start(new ProcessStartInfo(pathFileRun) { UseShellExecute = false, WorkingDirectory = dir });
            m_Started.Add(process);
            return process;
        }

        public void stop()
        {
            // cả tiến trình do chương trình tự khởi động lại
            var name = Path.GetFileNameWithoutExtension(pathFileRun);
            foreach (var process in m_Started.Concat(Process.GetProcessesByName(name)).Where(x => !x.HasExited))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            stop();
            Directory.Delete(dir, true);
        }

        public static string run(string fileName, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // Output is read to the end before waiting, so a full pipe cannot stall the child.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// số cửa sổ có tên title trên màn hình X
        /// </summary>
        public static int windows(string title)
        {
            // The tree prints each window name in quotes followed by a colon, so only an exact
            // title counts.
            return run("xwininfo", "-root -tree").Split('\n').Count(x => x.Contains("\"" + title + "\":"));
        }

        public static bool waitWindow(string title)
        {
            // At most 120 polls of 500 ms, about a minute.
            for (var i = 0; i < 120 && windows(title) == 0; i++) Thread.Sleep(500);
            return windows(title) > 0;
        }
    }
}
