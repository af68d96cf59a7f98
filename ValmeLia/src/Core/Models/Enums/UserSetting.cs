/*
 * Keys for user preferences read and written through IUserService; each description repeats the
 * member name, and Country is 0.
 */
using System;
using System.ComponentModel;

namespace ValmeLia.Core.Models.Enums
{
    public enum UserSetting
    {
        [Description("Country")]
        Country = 0,

        [Description("ConvertElementsExceedingMinMax")]
        ConvertElementsExceedingMinMax,

        [Description("UpdateDelayed")]
        UpdateDelayed,

        [Description("UpdateVersionPending")]
        UpdateVersionPending,

        [Description("Version")]
        Version,
    }
}
