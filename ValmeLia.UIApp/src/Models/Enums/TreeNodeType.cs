/*
 * Kinds of node in a traversal tree, each with Description display text;
 * ITraversalTreeConfiguration.SectionEndNodes picks which kinds end a section.
 */
using System.ComponentModel;

namespace ValmeLia.UIApp.Models.Enums
{
    public enum TreeNodeType
    {
        [Description("Undefined")]
        Undefined,

        [Description("Other")]
        Other,

        [Description("Change Direction")]
        ChangeDirection,

        [Description("Junction")]
        Junction,

        [Description("Straight")]
        Straight,

        [Description("Unconverted Straight")]
        UnconvertedStraight,

        [Description("Union")]
        Union
    }
}
