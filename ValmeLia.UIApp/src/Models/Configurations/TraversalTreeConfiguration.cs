/*
 * Supplies traversal settings: a union length limit in millimetres, a change-direction angle range
 * in degrees, and the node types that end a section, which stays null unless assigned.
 */
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Enums;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Models.Configurations
{
    public class TraversalTreeConfiguration : ITraversalTreeConfiguration
    {
        public double UnionMaxLength { get; set; } = 10;
        public int ChangeDirectionMinAngle { get; set; } = 50;
        public int ChangeDirectionMaxAngle { get; set; } = 150;
        public IEnumerable<TreeNodeType> SectionEndNodes { get; set; }
        
    }
}
