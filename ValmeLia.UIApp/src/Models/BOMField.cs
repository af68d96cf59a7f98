using System;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// One schedule column. Parameter is a BuiltInParameter or a shared parameter enum value.
    /// </summary>
    public class BOMField
    {
        public Enum Parameter { get; }
        public string ColumnHeadingOverride { get; }
        public BOMFieldFormatting Formatting { get; }
        public BOMStyle Style { get; }

        public BOMField(Enum parameter, string columnHeading, BOMFieldFormatting formatting, BOMStyle style)
        {
            Parameter = parameter;
            ColumnHeadingOverride = columnHeading;
            Formatting = formatting;
            Style = style;
        }

        public BOMField(Enum parameter, string columnHeading, BOMStyle style) : this(parameter, columnHeading, null, style)
        {
        }
    }
}
