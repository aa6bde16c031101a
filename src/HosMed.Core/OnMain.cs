using PELBETOR.Common;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace HosMed.Core
{
    public static class OnMain
    {
        /// <summary>
        /// người dùng đồng ý khởi động lại vào phiên bản mới
        /// </summary>
        public static bool restartApplication = false;

        private const int m_FirstSync = 3000;
        private const int m_NextSync = 5 * 60 * 1000;

        /// <summary>
        /// khi form chính mở: tải phiên bản mới trên ổ đĩa, lúc đầu rồi cứ vài phút, hỏi khởi động lại khi có phiên bản mới hơn
        /// </summary>
        /// <param name="typeProgram">Program của file chạy, có NameInAppLibary</param>
        public static void autoSyncOnMain(Type typeProgram)
        {
            var nameInAppLibary = (string)typeProgram.GetProperty("NameInAppLibary").GetValue(null);
            var dirApp = Path.Combine(ClsAppRun.BinPELBETOR, ClsAppRun.m_NameAppLibary, nameInAppLibary);
            new Thread(() => syncOnMain(dirApp)) { IsBackground = true }.Start();
        }

        private static void syncOnMain(string dirApp)
        {
            // OpenForms đổi khi luồng giao diện mở, đóng form: đọc lỗi thì đợi rồi đọc lại
            FrmMainMedicine frmMain = null;
            while (frmMain == null)
            {
                try
                {
                    frmMain = Application.OpenForms.OfType<FrmMainMedicine>().FirstOrDefault();
                }
                catch (InvalidOperationException)
                {
                }
                if (frmMain == null) Thread.Sleep(500);
            }
            Thread.Sleep(m_FirstSync);
            var asked = false;
            while (true)
            {
                try
                {
                    ClsAppRun.downloadOnDrive(dirApp, null);
                    string dirMax;
                    var versionMax = ClsAppRun.getMaxVersionComplete(dirApp, out dirMax);
                    if (!asked && versionMax > typeof(OnMain).Assembly.GetName().Version)
                    {
                        asked = true;
                        frmMain.Invoke(new Action(() =>
                        {
                            var message = string.Format("Đã có phiên bản mới v{0}. Khởi động lại chương trình để dùng phiên bản mới?", versionMax);
                            if (MessageBox.Show(frmMain, message, "Cập nhật phiên bản", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                restartApplication = true;
                                frmMain.Close();
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    ex.toLogFile(MethodBase.GetCurrentMethod());
                }
                Thread.Sleep(m_NextSync);
            }
        }
    }
}
