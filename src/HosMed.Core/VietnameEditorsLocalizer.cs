using DevExpress.XtraEditors.Controls;

namespace PELBETOR.CtrlDev
{
    /// <summary>
    /// chữ tiếng Việt cho các editor của DevExpress
    /// </summary>
    public class VietnameEditorsLocalizer : Localizer
    {
        public override string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                case StringId.XtraMessageBoxOkButtonText: return "Đồng ý";
                case StringId.XtraMessageBoxCancelButtonText: return "Hủy bỏ";
                case StringId.XtraMessageBoxYesButtonText: return "Có";
                case StringId.XtraMessageBoxNoButtonText: return "Không";
            }
            return base.GetLocalizedString(id);
        }
    }
}
