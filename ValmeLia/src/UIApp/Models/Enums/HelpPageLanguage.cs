/*
 * Countries, each tagged with a help page URI that EnumExtensions.GetHelpPageUri returns. The URIs
 * share one pattern and differ only in a two-letter country code, such as DE for Germany, so
 * adding a country means adding a member whose URI carries its own code in that position. Austria
 * is 0 and the rest follow in declaration order, making Switzerland 10.
 */
using ValmeLia.Core.Attributes;

namespace ValmeLia.UIApp.Models.Enums
{
    public enum HelpPageLanguage
    {
        [HelpPageUri("https://bimobject.com/braroren-group/product/AT-All_Cable_Management")]
        Austria = 0,

        [HelpPageUri("https://bimobject.com/braroren-group/product/BE-All_Cable_Management")]
        Belgium,

        [HelpPageUri("https://bimobject.com/braroren-group/product/FR-All_Cable_Management")]
        France,

        [HelpPageUri("https://bimobject.com/braroren-group/product/DE-All_Cable_Management")]
        Germany,

        [HelpPageUri("https://bimobject.com/braroren-group/product/IT-All_Cable_Management")]
        Italy,

        [HelpPageUri("https://bimobject.com/braroren-group/product/NL-All_Cable_Management")]
        Netherlands,

        [HelpPageUri("https://bimobject.com/braroren-group/product/PL-All_Cable_Management")]
        Poland,

        [HelpPageUri("https://bimobject.com/braroren-group/product/PT-All_Cable_Management")]
        Portugal,

        [HelpPageUri("https://bimobject.com/braroren-group/product/ES-All_Cable_Management")]
        Spain,

        [HelpPageUri("https://bimobject.com/braroren-group/product/SE-All_Cable_Management")]
        Sweden,

        [HelpPageUri("https://bimobject.com/braroren-group/product/CH-All_Cable_Management")]
        Switzerland,
    }
}
