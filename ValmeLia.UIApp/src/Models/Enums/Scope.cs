/*
 * How far a modify operation reaches: whole run, section, or single element; it is carried by
 * IModifyOptions.
 */
using System.ComponentModel;

namespace ValmeLia.UIApp.Models.Enums
{
    public enum Scope
    {
        Undefined,
        [Description("Run")]
        Run,
        [Description("Section")]
        Section,
        [Description("Single Element")]
        SingleElement
    }
}
