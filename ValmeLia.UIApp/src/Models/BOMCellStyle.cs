using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// A table cell style and the override options that say which of its attributes apply.
    /// </summary>
    public class BOMCellStyle
    {
        public TableCellStyle CellStyle { get; }
        public TableCellStyleOverrideOptions CellStyleOverrideOptions { get; }

        public BOMCellStyle(TableCellStyle cellStyle, TableCellStyleOverrideOptions overrides)
        {
            CellStyle = cellStyle;
            CellStyleOverrideOptions = overrides;
        }
    }
}
