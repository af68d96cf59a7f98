/*
 * Records a section of the tree by its start node, end node and length. Each instance gets a new
 * Guid at construction, and equality and hash codes use only that Guid, so two sections with the
 * same nodes and length are still different keys.
 */
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models.Enums;
using System;

namespace ValmeLia.UIApp.Models
{
    internal class TreeSection
    {
        private Guid _id;
        public TreeNode StartNode { get; internal set; }
        public TreeNode EndNode { get; internal set; }
        public double Length { get; set; }
        public TreeSection()
        {
            _id = Guid.NewGuid();
        }
        public void SetStartNode(TreeNode node)
        {
            StartNode = node;
        }
        public void SetEndNode(TreeNode node)
        {
            EndNode = node;
        }

        public void SetLength(double length)
        {
            Length = length;
        }

        public override bool Equals(object obj)
        {
            TreeSection other = obj as TreeSection;
            if (other == null)
            {
                return false;
            }
            return other._id == _id;
        }
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }
    }
}
