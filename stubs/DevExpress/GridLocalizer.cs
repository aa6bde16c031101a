// Stand-in for DevExpress.XtraGrid.Localization.GridLocalizer: not DevExpress's code, only what HospitalMedicine calls.
namespace DevExpress.XtraGrid.Localization
{
    public enum GridStringId
    {
        GridGroupPanelText,
        FindControlFindButton,
        FindControlClearButton
    }

    public class GridLocalizer
    {
        public static GridLocalizer Active { get; set; } = new GridLocalizer();

        public virtual string GetLocalizedString(GridStringId id)
        {
            switch (id)
            {
                case GridStringId.GridGroupPanelText: return "Drag a column header here to group by that column";
                case GridStringId.FindControlFindButton: return "Find";
                case GridStringId.FindControlClearButton: return "Clear";
            }
            return id.ToString();
        }
    }
}
