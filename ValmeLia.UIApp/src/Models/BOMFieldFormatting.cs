using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// Column widths are in internal units (feet).
    /// </summary>
    public class BOMFieldFormatting
    {
        public double GridColumnWidth { get; set; }
        public double SheetColumnWidth { get; set; }
        public ScheduleHeadingOrientation HeadingOrientation { get; set; }
        public ScheduleHorizontalAlignment HorizontalAlignment { get; set; }
        public bool IsHidden { get; set; }
    }
}
