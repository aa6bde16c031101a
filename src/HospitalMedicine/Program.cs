/*
 * Lays out the application's runtime folders under the common application data folder and keeps
 * the executable's libraries in versioned subfolders there, then starts the main form. Main
 * attaches an assembly resolver and, outside debugging, moves the .dll and .exe files beside the
 * executable into a folder named from the assembly version and marks it complete. It then calls
 * runMain, which sets culture and localizers and shows the form. m_DicMaxBinPELBETORApp picks the
 * highest completed version folder, which is cached in MaxBinPELBETORApp.
 * CurrentDomain_AssemblyResolve loads missing assemblies from that folder, so the resolver must be
 * attached before any moved library is needed.
 */
using HospitalMedicine.Properties;
using HosMed.Core;
using System;
using System.Windows.Forms;
using PELBETOR.Common;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Threading;
using PELBETOR.CtrlDev;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraEditors.Controls;
using System.Text.RegularExpressions;
using PELBETOR.Adapter.HosAdmin;
using System.Data;


namespace HospitalMedicine
{
    static class Program
    {
        #region Check run
        /// <summary>
        /// True when a debugger is attached or the running file name ends with the checked suffix.
        /// In that case file moving, downloads and updates are skipped, and assemblies resolve from
        /// the executable's own folder.
        /// </summary>
        private static bool IsRunOnCoding
        {
            get { return Debugger.IsAttached || pathFileRun.ToLower().EndsWith("..vshost.exe".ToLower()); }
        }
        #endregion

        #region Name and path PELBETOR file
        /// <summary>
        /// Re-read from the current process on every access rather than cached; nameFileRun and
        /// pathDirFileRun derive from it each time.
        /// </summary>
        public static string pathFileRun
        {
            get { return Process.GetCurrentProcess().MainModule.FileName; }
        }
        public static string nameFileRun
        {
            get { return Path.GetFileName(pathFileRun); }
        }
        public static string pathDirFileRun
        {
            get { return Path.GetDirectoryName(pathFileRun); }
        }

        /// <summary>
        /// Folder and file names combined under BinPELBETOR to form the public library,
        /// per-application library and local database paths.
        /// </summary>
        private const string m_NameBinPELBETOR = "binPELBETOR";
        private const string m_NamePublicLibary = "publicLibary";
        private const string m_NameAppLibary = "appLibary";
        private const string m_NameLocalDB = "localDatabase";
        /// <summary>
        /// Marker file written into a version folder once all files are copied;
        /// m_DicMaxBinPELBETORApp ignores folders that lack it, so half-copied folders are never
        /// chosen.
        /// </summary>
        private const string m_DOWLOADCOMPLETED = "pelbetor_log_auto_download_completed.dat";

        private static string m_BinPELBETOR01
        {
            get { return Path.Combine(pathDirFileRun, m_NameBinPELBETOR); }
        }
        private static string m_BinPELBETOR02
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_NameBinPELBETOR); }
        }
        private static string m_BinPELBETOR03
        {
            get { return Path.Combine(Path.GetTempPath(), m_NameBinPELBETOR); }
        }
        private static string m_BinPELBETOR = "";
        /// <summary>
        /// Resolves once to m_BinPELBETOR02, the common application data folder, creating it on
        /// first access; later calls return the cached path without checking that it still exists.
        /// </summary>
        private static string BinPELBETOR
        {
            get
            {
                if (m_BinPELBETOR == "")
                {
                    m_BinPELBETOR = m_BinPELBETOR02;
                    if (!Directory.Exists(m_BinPELBETOR)) Directory.CreateDirectory(m_BinPELBETOR);
                }
                return m_BinPELBETOR;
            }
        }
        private static string m_BinPELBETORApp = "";
        /// <summary>
        /// Cached as BinPELBETOR\appLibary\NameInAppLibary and created on first access, so each
        /// executable name gets its own set of version folders.
        /// </summary>
        private static string BinPELBETORApp
        {
            get
            {
                if ((m_BinPELBETORApp ?? "") == "")
                {
                    m_BinPELBETORApp = Path.Combine(BinPELBETOR, m_NameAppLibary, NameInAppLibary);
                    if (!Directory.Exists(m_BinPELBETORApp)) Directory.CreateDirectory(m_BinPELBETORApp);
                }
                return m_BinPELBETORApp;
            }
        }
        private static string m_BinPELBETORPublic = "";
        /// <summary>
        /// Unlike the other folder properties, this one re-checks and re-creates the directory on
        /// every access, not only the first.
        /// </summary>
        private static string BinPELBETORPublic
        {
            get
            {
                if ((m_BinPELBETORPublic ?? "") == "") m_BinPELBETORPublic = Path.Combine(BinPELBETOR, m_NamePublicLibary);
                if (!Directory.Exists(m_BinPELBETORPublic)) Directory.CreateDirectory(m_BinPELBETORPublic);
                return m_BinPELBETORPublic;
            }
        }

        // biến dev jan cry
        private static List<string> m_DevJanCry = new List<string>() { "DevExpress.", "CrystalDecisions.", "Janus." };
        #endregion

        #region ver 2.6.2.5
        /// <summary>
        /// Caches the folder to load libraries from. If no completed version folder exists it
        /// returns "" without caching, so the next access scans the disk again. Any failure is
        /// rethrown wrapped with the declaring type and method name.
        /// </summary>
        private static string MaxBinPELBETORApp
        {
            get
            {
                try
                {
                    if ((m_MaxBinPELBETORApp ?? "") == "")
                    {
                        if (IsRunOnCoding)
                        {
                            m_MaxBinPELBETORApp = pathDirFileRun;
                        }
                        else
                        {
                            var dic = m_DicMaxBinPELBETORApp;
                            if (dic == null || dic.Count == 0) return "";
                            m_MaxBinPELBETORApp = dic.First().Key;
                        }
                    }
                    return m_MaxBinPELBETORApp;
                }
                catch (Exception ex)
                {
                    var stackFrame = new StackFrame(); var method = stackFrame.GetMethod();
                    throw new Exception(
                        string.Format("Lỗi code [{0}]", string.Join(".", method.DeclaringType.FullName, method.Name)), ex);
                }
            }
        }
        private static string m_MaxBinPELBETORApp = "";



        /// <summary>
        /// Strips every character other than letters, digits, underscore and dot from the
        /// executable name, e.g. "Hos Med(1).exe" becomes "HosMed1.exe", giving a folder name that
        /// is safe to use.
        /// </summary>
        public static string NameInAppLibary
        {
            get { return Regex.Replace(nameFileRun, "[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled); }
        }

        /// <summary>
        /// lấy phiên bản của assembly
        /// </summary>
        /// <param name="pathFileString"></param>
        /// <returns></returns>
        private static Version getVersion(string pathFileString)
        {
            // Returns null for a missing file; otherwise ProductVersion is parsed, and a value
            // that Version cannot parse also yields null instead of an exception.
            if (!File.Exists(pathFileString)) return null;
            try
            {
                var info = FileVersionInfo.GetVersionInfo(pathFileString);
                return new Version(info.ProductVersion);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// lấy phiên bản của assembly
        /// </summary>
        /// <param name="arrbyte"></param>
        /// <returns></returns>
        private static Version getVersion(byte[] arrbyte)
        {
            if (arrbyte == null) return null;
            try
            {
                // Loads the bytes into the current application domain only to read the assembly
                // version; any load failure yields null.
                var assembly = Assembly.Load(arrbyte);
                return assembly.GetName().Version;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lấy dll clone ra thư mục chung
        /// </summary>
        /// <param name="pathLibary"></param>
        private static void copyToPublicLibary(string pathLibary)
        {
            // Null or empty paths, and files whose names do not end in "dll" or "exe", are
            // ignored.
            if ((pathLibary ?? "") == "") return;
            var extentionfile = Path.GetFileName(pathLibary);
            var onlynamefile = Path.GetFileNameWithoutExtension(pathLibary);
            if (File.Exists(pathLibary) && (extentionfile.ToLower().EndsWith("dll") || extentionfile.ToLower().EndsWith("exe")))
            {
                Version version = getVersion(pathLibary);
                // Files without a readable version are copied flat into the public folder,
                // overwriting any older copy, and copy errors are ignored.
                if (version == null)
                {
                    try
                    {
                        File.Copy(pathLibary, Path.Combine(BinPELBETORPublic, extentionfile), true);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    var pathDirVersion = Path.Combine(BinPELBETORPublic, string.Format("{0}.v.{1}", onlynamefile, version.ToString()));
                    if (!Directory.Exists(pathDirVersion))
                    {
                        if (!Directory.Exists(pathDirVersion)) Directory.CreateDirectory(pathDirVersion);
                        if (!File.Exists(Path.Combine(pathDirVersion, extentionfile)))
                        {
                            try
                            {
                                File.Copy(pathLibary, Path.Combine(pathDirVersion, extentionfile));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputed on every access, with no caching. It returns a one-entry map from the winning
        /// folder to its version, or null when nothing qualifies.
        /// </summary>
        private static Dictionary<string, Version> m_DicMaxBinPELBETORApp
        {
            get
            {
                if (!Directory.Exists(BinPELBETORApp)) return null;
                string key = "";
                Version value = null;
                string pathMaxFileLibary = "";
                // Searches every subfolder of the app library for the main library file, so each
                // version folder is one candidate.
                var allFileLibary = Directory.GetFiles(BinPELBETORApp, mainLibary, SearchOption.AllDirectories).ToList();
                if (allFileLibary != null && allFileLibary.Count > 0)
                {
                    foreach (var filelibary in allFileLibary)
                    {
                        var dirfilelibary = Path.GetDirectoryName(filelibary);
                        // Only folders holding the download-complete marker are considered, and
                        // files whose version cannot be read are skipped.
                        var allFileComplete = Directory.GetFiles(dirfilelibary, m_DOWLOADCOMPLETED, SearchOption.TopDirectoryOnly);
                        if (allFileComplete != null && allFileComplete.Length > 0)
                        {
                            var version = getVersion(filelibary);
                            if (version != null)
                            {
                                // The first valid candidate seeds the maximum. Later ones replace
                                // it when their version is higher, or when it is equal and the
                                // file was created more recently.
                                if (value == null)
                                {
                                    value = version;
                                    pathMaxFileLibary = filelibary;
                                    key = dirfilelibary;
                                }
                                else if (version > value || (version == value && File.GetCreationTime(filelibary) > File.GetCreationTime(pathMaxFileLibary)))
                                {
                                    value = version;
                                    pathMaxFileLibary = filelibary;
                                    key = dirfilelibary;
                                }
                            }
                        }
                    }
                }
                if ((key ?? "") != "" && value != null) return new Dictionary<string, Version> { { key, value } };
                return null;
            }
        }

        /// <summary>
        /// chuyển các dll, exe cạnh file chạy vào thư mục phiên bản của app, dọn các thư mục phiên bản cũ
        /// </summary>
        public static bool initBinPELBETORMainFirst()
        {
            // Returns true only when a version folder name was built and at least one .dll or .exe
            // sits beside the executable; otherwise it changes nothing and returns false. An
            // exception from getNameFromVerion is not caught here and leaves Main.
            var lstExtension = new List<string> { ".dll", ".exe" };
            var versionAssembly = Assembly.GetExecutingAssembly().GetName().Version;
            var namedir = getNameFromVerion(versionAssembly);
            var filePaths = Directory.GetFiles(pathDirFileRun, "*.*", SearchOption.TopDirectoryOnly).ToList();
            List<string> lstPath = null;
            if (filePaths != null && filePaths.Count > 0)
            {
                // Extensions are compared in lower case, so ".DLL" and ".Exe" files are included.
                lstPath = filePaths.Where(x => lstExtension.Contains(Path.GetExtension(x.ToLower()))).ToList();
            }

            // tiến hành copy các file vào thư mục phiên bản
            if ((namedir ?? "") != "" && lstPath != null && lstPath.Count > 0)
            {
                var pathBinPELBETOR2 = Path.Combine(BinPELBETORApp, namedir);
                if (!Directory.Exists(pathBinPELBETOR2)) Directory.CreateDirectory(pathBinPELBETOR2);
                foreach (var pathLibary in lstPath)
                {
                    // The running executable is skipped, so it is neither copied nor deleted.
                    if (pathLibary != pathFileRun)
                    {
                        // Rebases the file path by replacing its directory part with the version
                        // folder, keeping the file name.
                        var pathLibary2 = pathLibary.Replace(Path.GetDirectoryName(pathLibary), pathBinPELBETOR2);
                        if (!File.Exists(pathLibary2)) File.Copy(pathLibary, pathLibary2, true);
                        copyToPublicLibary(pathLibary);
                        // Files whose names start with one of the m_DevJanCry prefixes stay beside
                        // the executable; all others are deleted once copied, and delete errors
                        // are ignored. From then on they are found through
                        // CurrentDomain_AssemblyResolve.
                        if (!checkFileInDevJanCry(pathLibary))
                        {
                            try
                            {
                                File.Delete(pathLibary);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // Written only after every copy, which makes this folder eligible in
                // m_DicMaxBinPELBETORApp.
                File.Create(Path.Combine(pathBinPELBETOR2, m_DOWLOADCOMPLETED)).Close();

                // dọn rác app library
                var oldDirs = Directory.GetDirectories(BinPELBETORApp, "*0000", SearchOption.TopDirectoryOnly);
                // Every other top-level folder whose name ends in "0000" is removed;
                // getNameFromVerion always produces such names. The current folder is excluded by
                // a case-insensitive comparison.
                if (oldDirs != null && oldDirs.Length > 0)
                {
                    foreach (var item in oldDirs)
                    {
                        if (item.ToLower() != pathBinPELBETOR2.ToLower())
                        {
                            try
                            {
                                Directory.Delete(item, true);
                            }
                            catch
                            {
                                // When a whole-folder delete fails, each file is deleted on its
                                // own so the second Directory.Delete below has a better chance;
                                // all failures are ignored.
                                var oldFiles = Directory.GetFiles(item, "*.*", SearchOption.AllDirectories);
                                if (oldFiles != null && oldFiles.Length > 0)
                                {
                                    foreach (var filepath in oldFiles)
                                    {
                                        try
                                        {
                                            File.Delete(filepath);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            try
                            {
                                Directory.Delete(item, true);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// tải localDB
        /// </summary>
        /// <returns></returns>
        private static bool downloadLocalDB()
        {
            try
            {
                // The local database folder lives inside the per-application folder. Exceptions
                // are logged with the calling method and turned into false.
                var dirPLocalDB = Path.Combine(BinPELBETORApp, m_NameLocalDB);
                if (!Directory.Exists(dirPLocalDB)) Directory.CreateDirectory(dirPLocalDB);
                return AInstallModule.loadClient(pathFileRun, dirPLocalDB);
            }
            catch (Exception ex)
            {
                ex.toLogFile(new StackFrame().GetMethod());
                return false;
            }
        }

        /// <summary>
        /// phiên bản của PELBETOR
        /// </summary>
        /// <param name="versionAssembly"></param>
        /// <returns></returns>
        private static string getNameFromVerion(Version versionAssembly)
        {
            try
            {
                // Builds "yyyyMMdd_" + two-digit Revision + "0000". Minor gives the two-digit year
                // after "20". Build is padded to four digits and split into MMDD, e.g. Build 315
                // becomes "0315", giving month 3 and day 15. Revision 7 becomes "07".
                if (versionAssembly == null) return "";

                //yyyyMMdd
                short year = Convert.ToInt16("20" + versionAssembly.Minor.ToString());
                short month = Convert.ToInt16(versionAssembly.Build.ToString().PadLeft(4, '0').Substring(0, 2));
                short day = Convert.ToInt16(versionAssembly.Build.ToString().PadLeft(4, '0').Substring(2, 2));
                var strRevision = versionAssembly.Revision.ToString().PadLeft(2, '0');

                // An impossible month or day, or a Minor that makes the year exceed 9999, throws
                // here and is rethrown wrapped with the method name.
                DateTime date = new DateTime(year, month, day);
                return date.ToString("yyyyMMdd_", System.Globalization.CultureInfo.InvariantCulture) + strRevision + "0000";
            }
            catch (Exception ex)
            {
                var stackFrame = new StackFrame(); var method = stackFrame.GetMethod();
                throw new Exception(
                    string.Format("Lỗi code [{0}]", string.Join(".", method.DeclaringType.FullName, method.Name)), ex);
            }
        }

        /// <summary>
        /// pathFile có phải là dll của dev, jancry 
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        private static bool checkFileInDevJanCry(string pathFile)
        {
            // A case-sensitive prefix match on the file name only, e.g. "DevExpress.Data.dll"
            // matches and "devexpress.data.dll" does not.
            return m_DevJanCry.Any(x => Path.GetFileName(pathFile).StartsWith(x));
        }

        private static void setSystem()
        {
            // Currency group sizes 3, 2, 2 group 123456789 as "12,34,56,789", since the last size
            // repeats for the leading digits.
            int[] groupSizes = new int[] { 3, 2, 2 };

            CultureInfo culture = new CultureInfo("en-US");
            // Both formatters start from culture-independent defaults, not en-US, so only the
            // properties set below differ from invariant formatting.
            DateTimeFormatInfo dateFormatter = new DateTimeFormatInfo();
            NumberFormatInfo numberFormatter = new NumberFormatInfo();

            dateFormatter.DateSeparator = "/";
            dateFormatter.LongDatePattern = "dd/MMM/yyyy";
            dateFormatter.ShortDatePattern = "dd/MM/yyyy";
            dateFormatter.LongTimePattern = "hh:mm:ss tt";
            dateFormatter.ShortTimePattern = "hh:mm tt";

            // Only currency formatting gets three decimals and the 3,2,2 grouping; other number
            // formats keep the defaults.
            numberFormatter.CurrencyDecimalDigits = 3;
            numberFormatter.CurrencyDecimalSeparator = ".";
            numberFormatter.CurrencyGroupSizes = groupSizes;
            numberFormatter.CurrencyGroupSeparator = ",";
            // Positive infinity formats as a single space, so it shows blank instead of a symbol.
            numberFormatter.PositiveInfinitySymbol = " ";

            culture.DateTimeFormat = dateFormatter;
            culture.NumberFormat = numberFormatter;

            Application.CurrentCulture = culture;

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
        #endregion


        private const string mainLibary = "HosMed.Core.dll";
        private const string m_NamePELBETORClient = "PELBETOR.AppStore.Client.exe";
        #region version 2.6.2.2
        [STAThread]
        static void Main()
        {
            // Attached first, so assemblies removed from beside the executable can be found before
            // any code needs them.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Moves the libraries into the version folder before runMain runs; the types runMain
            // uses are resolved when it is compiled, which happens after this move.
            if (!IsRunOnCoding)
            {
                initBinPELBETORMainFirst();
            }

            runMain();
        }
        #endregion

        #region version 2.6.2.0
        /// <summary>
        /// The order matters: DevExpress, Crystal Reports and Janus files are restored and a
        /// download is attempted before the single-instance check. Culture, localizers, the local
        /// database and the form are set up only when no other instance is running. After the form
        /// closes, the update step runs outside debugging.
        /// </summary>
        private static void runMain()
        {
            // copy DevJanCry
            PELBETOR.Common.ClsAppRun.copyRevertDevJanCry(MaxBinPELBETORApp);

            if (!IsRunOnCoding)
            {
                try
                {
                    PELBETOR.Common.ClsAppRun.downloadOnDrive(BinPELBETORApp, null);
                }
                catch
                {

                }
            }

            if (!ClsAppRunning.AlreadyRunning())
            {
                setSystem();

                try
                {
                    // The value is read only to evaluate the property; any exception is ignored.
                    var legacyV2Enabled = RuntimePolicyHelper.LegacyV2RuntimeEnabledSuccessfully;
                }
                catch
                {

                }

                // Installs the Vietnamese editor and grid localizers before the form is created.
                Localizer.Active = new VietnameEditorsLocalizer();
                GridLocalizer.Active = new VnGridLocalizer();

                if (!IsRunOnCoding)
                {
                    try
                    {
                        downloadLocalDB();
                    }
                    catch
                    {

                    }
                }

                var frmMain = new FrmMainMedicine();

                OnMain.autoSyncOnMain(typeof(Program));
                try
                {
                    var dic = m_DicMaxBinPELBETORApp;
                    if (dic != null && dic.Count > 0)
                    {
                        var max = dic.First().Value;
                        frmMain.Text += string.Format(" [v{0}.{1}.{2}.{3}]", max.Major, max.Minor, max.Build.ToString().PadLeft(4, '0'), max.Revision.ToString().PadLeft(2, '0'));
                    }
                }
                catch
                {
                }

                // Blocks until the main form closes; only then does the update call below run.
                Application.Run(frmMain);

                if (!IsRunOnCoding) PELBETOR.Common.ClsAppRun.updateNewVersionWhenCloseApplication(BinPELBETORApp, PELBETOR.Common.ClsAppRun.processIDExeRuning, OnMain.restartApplication);
            }
        }
        #endregion

        #region ver 2.6.1.7 - xử lý sự kiện cho appdomain

        /// <summary>
        /// returns an already loaded assembly with the same name,
        /// otherwise loads it from the max PELBETOR folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            // Takes the simple name, e.g. "HosMed.Core, Version=…" becomes "HosMed.Core". A name
            // without a comma only has ".dll" removed.
            var name = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", ""); //name is HosMed.Core

            //kiểm tra xem tài nguyên nào đang call
            if (name.EndsWith("_resources") || name.EndsWith(".resources")) return null;
            // Returns an already loaded assembly with the same simple name regardless of version;
            // this match needs a comma in both the requested and the loaded names.
            var lstType = AppDomain.CurrentDomain.GetAssemblies();
            var check = lstType.Where(x => x.FullName.Contains(",") && args.Name.Contains(",") && x.FullName.Split(',')[0] == args.Name.Split(',')[0]);
            if (check.Any())
            {
                return check.First();
            }
            else
            {
                // Looks only at the top level of the selected version folder, trying name.dll
                // before name.exe.
                if ((MaxBinPELBETORApp ?? "") != "" && Directory.Exists(MaxBinPELBETORApp))
                {
                    var extensions = new List<string>() { ".dll", ".exe" };
                    foreach (var extension in extensions)
                    {
                        var dllMax = Directory.GetFiles(MaxBinPELBETORApp, name + extension, SearchOption.TopDirectoryOnly);
                        if (dllMax != null && dllMax.Length > 0)
                        {
                            // The file is read into memory and loaded from its bytes rather than
                            // its path. If nothing matches, null is returned and the runtime
                            // reports the load failure.
                            var arrbyte = File.ReadAllBytes(dllMax[0]);
                            return Assembly.Load(arrbyte);
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
