/*
 * Two image sizes, each with a description holding a png file name such as "32.png".
 */
using System.ComponentModel;

namespace ValmeLia.Core.Models.Enums
{
    public enum RevitImageSize
    {
        [Description("16.png")]
        Small = 0,

        [Description("32.png")]
        Large,
    }
}
