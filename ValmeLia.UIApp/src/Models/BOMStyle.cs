namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// Styles of a column: its heading cell and its body cells; either may be null.
    /// </summary>
    public class BOMStyle
    {
        public BOMCellStyle HeaderStyle { get; set; }
        public BOMCellStyle BodyStyle { get; set; }
    }
}
