/*
 * Traversal settings: minimum and maximum change-direction angles as integers, node types that end
 * a section, and a maximum union length.
 */
using ValmeLia.UIApp.Models.Enums;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ITraversalTreeConfiguration
    {
        int ChangeDirectionMaxAngle { get; set; }
        int ChangeDirectionMinAngle { get; set; }
        IEnumerable<TreeNodeType> SectionEndNodes { get; set; }
        double UnionMaxLength { get; set; }
    }
}
