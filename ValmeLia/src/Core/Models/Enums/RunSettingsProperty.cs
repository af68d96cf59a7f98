/*
 * Names run settings, each with a description equal to its member name except Undefined, which has
 * none; the first four described members are marked as RFA parameters.
 */
using System;
using System.ComponentModel;

namespace ValmeLia.Core.Models.Enums
{
    public enum RunSettingsProperty
    {
        Undefined = 0,

        [Description("Country")]    // RFA Parameter
        Country,

        [Description("Category")]   // RFA Parameter
        Category,

        [Description("Range")]      // RFA Parameter
        Range,

        [Description("Material")]   // RFA Parameter
        Material,

        [Description("Channels")]
        Channels,

        [Description("Height")]
        Height,

        [Description("Width")]
        Width,

        [Description("Color")]
        Color,

        [Description("CoverSize")]
        CoverSize,
    }
}
