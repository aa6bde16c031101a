using System.Windows.Forms;

namespace HosMed.Core
{
    /// <summary>
    /// form chính của HospitalMedicine
    /// </summary>
    public class FrmMainMedicine : Form
    {
        public FrmMainMedicine()
        {
            Text = "HospitalMedicine";
        }
    }
}
