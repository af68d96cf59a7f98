/*
 * Enumerates fitting kinds, each with a display description and a fitting identifier string that
 * EnumExtensions reads; Undefined carries neither, so both lookups return empty for it.
 */
using System.ComponentModel;
using ValmeLia.Core.Attributes;

namespace ValmeLia.Core.Models.Enums
{
    public enum FittingType
    {
        Undefined = 0,

        [Description("Straight")]
        [FittingIdentifier("straight")]
        Straight = 1,

        /// <summary>
        /// The identifier need not follow the member name: HorizontalBend maps to "int-ext-corner".
        /// </summary>
        [Description("Horizontal Bend")]
        [FittingIdentifier("int-ext-corner")]
        HorizontalBend = 2,

        [Description("Inside Vertical Bend")]
        [FittingIdentifier("inside-flat-corner")]
        InsideVerticalBend = 3,

        [Description("Outside Vertical Bend")]
        [FittingIdentifier("outside-flat-corner")]
        OutsideVerticalBend = 4,

        [Description("Tee")]
        [FittingIdentifier("tee")]
        Tee = 5,

        [Description("Union")]
        [FittingIdentifier("union")]
        Union = 6,

        [Description("End Cap")]
        [FittingIdentifier("end-cap")]
        End = 7,

        [Description("Transition")]
        [FittingIdentifier("transition")]
        Transition = 8,
    }
}
