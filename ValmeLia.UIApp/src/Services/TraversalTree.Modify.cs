using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Services;

public partial class TraversalTree
{
    /// <summary>
    /// Runs the action on the element alone (SingleElement or Undefined scope) or on every node of
    /// its run or section. The walk starts at the node chosen by GetTreeStartElement; without one
    /// nothing runs and null is returned. The whole tree is read before the first action, so
    /// actions may replace or delete elements. In order, the main branch (at each junction the
    /// child with the most descendants) goes first and the sub branches follow; unordered, the
    /// nodes go depth first. With calculateFlow, each straight gets its Flow just before its
    /// action, the start straight taking it from flowReferencePoint. Returns the start node; Root
    /// and Nodes hold the tree.
    /// </summary>
    public TreeNode Modify(Element root, Action<TreeNode> action, IModifyOptions options, TreeStart startFilter = TreeStart.Undefined,
        IEnumerable<string> familyNameFilters = null, bool calculateFlow = false, XYZ flowReferencePoint = null)
    {
        if (root == null)
        {
            throw new ArgumentNullException(nameof(root));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        if (options.Scope == Scope.SingleElement || options.Scope == Scope.Undefined)
        {
            _root = null;
            _nodes = new Queue<TreeNode>();
            ModifySingleElement(root, action, calculateFlow, flowReferencePoint);
            return null;
        }

        var startElement = GetTreeStartElement(root, options, startFilter, familyNameFilters);
        if (startElement == null)
        {
            return null;
        }

        var startNode = CreateRootNode(startElement);
        _root = startNode;
        // This first walk only reads the tree; the action walks below reuse its nodes.
        _nodes = startNode.CollectDescendants(options);

        var branchIds = new List<double>();
        if (options.ModifyInOrder)
        {
            _branchesIds.Clear();
            _curSubBranchId = 0;
            _treeSplitted = false;
            SplitTree(options);
            if (_treeSplitted)
            {
                branchIds = _branchesIds.ToList();
            }
        }

        if (action == null)
        {
            return startNode;
        }

        var actionId = Guid.NewGuid();
        foreach (var branchId in branchIds)
        {
            CollectNodes(startNode, action, actionId, options, branchId, calculateFlow, flowReferencePoint);
        }

        // Without a branch id this reaches every node; those already done in a branch walk are
        // skipped by the action id, so this only covers nodes no branch took.
        CollectNodes(startNode, action, actionId, options, null, calculateFlow, flowReferencePoint);

        return startNode;
    }

    /// <summary>
    /// Walks on from junction: the path of the child with the most descendants, up to the next
    /// junction, continues the branch branchId, and the runner-up child gets a new sub branch id
    /// for all its descendants (any further child keeps none). This repeats at each junction
    /// reached until the path ends or, around a closed loop, comes back to a section already
    /// split.
    /// </summary>
    private void SplitTree(TreeNode junction, IModifyOptions options, double branchId)
    {
        var doneSections = new List<List<TreeNode>>();

        while (junction != null && junction.ChildNodes.Any())
        {
            GetSubBranches(junction, options, out var masterBranchSection, out var subBranch);
            if (!masterBranchSection.Any())
            {
                break;
            }

            var section = masterBranchSection.ToList();
            if (doneSections.Any(s => CompareBranches(s, section)))
            {
                break;
            }
            doneSections.Add(section);

            if (subBranch != null && subBranch.Any())
            {
                subBranch.Peek().IsSubBranchStart = true;
                AssignBranchId(subBranch, ++_curSubBranchId);
            }

            // The next junction is taken first, as AssignBranchId drops a leading junction.
            junction = GetJunction(masterBranchSection);
            AssignBranchId(masterBranchSection, branchId);
        }

        _treeSplitted = true;
    }
}
