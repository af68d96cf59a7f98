/*
 * Holds a tree of TreeNode values with a root and a node queue. Modify runs an action over nodes
 * reached from an element under modify options, with an optional start rule, family name filters
 * and flow from a reference point; two helpers return the start element or node.
 */
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;
using System;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ITraversalTree
    {
        Queue<TreeNode> Nodes { get; set; }
        TreeNode Root { get; }
        TreeNode Modify(Autodesk.Revit.DB.Element root, Action<TreeNode> action, IModifyOptions options, TreeStart startFilter = TreeStart.Undefined, IEnumerable<string> familyNameFilters = null, bool calculateFlow = false, XYZ flowReferencePoint = null);
        Autodesk.Revit.DB.Element GetTreeStartElement(Autodesk.Revit.DB.Element element, IModifyOptions options, TreeStart startFilter, IEnumerable<string> familyNameFilters = null);
        TreeNode GetTreeStartNode(Autodesk.Revit.DB.Element element, IModifyOptions options, TreeStart startFilter, IEnumerable<string> familyNameFilters = null);
    }
}
