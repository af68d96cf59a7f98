/*
 * Enumerates shared parameters, keeping each one's code in its Description attribute, which
 * GetDescription returns. Codes starting EF are marked as ETIM features and codes starting HG as
 * single values.
 */
using System;
using System.ComponentModel;

using ValmeLia.Core.Attributes;

namespace ValmeLia.Core.Models.Enums
{
    public enum HGSharedParameterETIMClass
    {
        Undefined = 0,

        [Description("EF000001")]   // ETIM
        NominalCurrent = 1,

        /// <summary>
        /// Members without explicit numbers continue from NominalCurrent = 1, so Colour is 2 and
        /// PositionId is 16.
        /// </summary>
        [Description("EF000007")]   // ETIM
        Colour,

        [Description("EF000008")]   // ETIM
        Width,

        [Description("EF000049")]   // ETIM
        Depth,

        [Description("EF002169")]   // ETIM
        Material,

        [Description("EF000025")]   // ETIM
        HalogenFree,

        [Description("EF004430")]   // ETIM
        NumberOfCovers,

        [Description("EF000116")]   // ETIM
        RALNumber,

        [Description("HG000061")]   // Single Country
        SelectedCountry,

        [Description("HG000036")]   // Single MaterialId
        MaterialId,

        [Description("HG000004")]   // Single ManufacturerReference
        ManufacturerReference,

        [Description("HG000063")]   // Single Short Code
        ShortCode,

        [Description("HG000064")]   // Single Length
        Length,

        [Description("HG000066")]   // Single ChangeConverSide
        ChangeConverSide,

        /// <summary>
        /// Only RunId and PositionId carry a ParameterName; GetParameterName returns an empty
        /// string for every other member.
        /// </summary>
        [ParameterName("HG000067 - Run Id")]
        [Description("HG000067")]   // Single RunId
        RunId,

        [ParameterName("HG000068 - Position Id")]
        [Description("HG000068")]   // Single PositionId
        PositionId,
    }
}
