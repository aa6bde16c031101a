using DevExpress.XtraGrid.Localization;

namespace PELBETOR.CtrlDev
{
    /// <summary>
    /// chữ tiếng Việt cho lưới của DevExpress
    /// </summary>
    public class VnGridLocalizer : GridLocalizer
    {
        public override string GetLocalizedString(GridStringId id)
        {
            switch (id)
            {
                case GridStringId.GridGroupPanelText: return "Kéo tiêu đề cột vào đây để nhóm theo cột đó";
                case GridStringId.FindControlFindButton: return "Tìm";
                case GridStringId.FindControlClearButton: return "Xóa";
            }
            return base.GetLocalizedString(id);
        }
    }
}
