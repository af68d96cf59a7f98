using Autodesk.Revit.DB;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Models
{
    public partial class TreeNode
    {
        /// <summary>
        /// Set once the node's children have been read, so later walks reuse the same child nodes
        /// even after actions have changed or deleted elements.
        /// </summary>
        private bool _childrenCollected;

        /// <summary>
        /// Depth-first, pre-order walk that queues each element once. A node's children are read
        /// first, also where the walk stops (a node of breakAtNodeType, or a section end node
        /// other than the root in Section scope). Then, for the nodes of the requested branch
        /// (every node when branchIdToExecuteAction is null), the flow is set when asked and the
        /// action runs, once per action id and only on valid elements.
        /// </summary>
        private void CollectDescendants(TreeNode node, ref Queue<TreeNode> queue, IModifyOptions options, Action<TreeNode> action, Guid? actionId, double? branchIdToExecuteAction, bool calculateFlow, XYZ flowReferencePoint, TreeNodeType? breakAtNodeType)
        {
            if (node == null)
            {
                return;
            }
            // A node whose element is gone and whose children were never read can lead nowhere;
            // it is a second path to an element already walked.
            if (!node._childrenCollected && !node.Element.IsValid())
            {
                return;
            }
            if (queue.Any(n => IsSameElement(n, node)))
            {
                return;
            }

            queue.Enqueue(node);

            if (!node._childrenCollected)
            {
                // Read before the action, which may replace or delete the element. Children
                // already read by another walk are kept, since reading again appends.
                if (!node.ChildNodes.Any() && node.Element.IsValid())
                {
                    node.CollectChildren();
                }
                node._childrenCollected = true;
            }

            bool isTarget = branchIdToExecuteAction == null || node.BranchId == branchIdToExecuteAction;
            bool executed = actionId != null && node.ExecutedActions.Contains(actionId);
            if (isTarget && !executed && node.Element.IsValid())
            {
                if (calculateFlow)
                {
                    node.Flow = CalculateFlow(node, flowReferencePoint);
                }
                if (action != null)
                {
                    node.Modify(action, actionId);
                    if (actionId != null)
                    {
                        node.ExecutedActions.Enqueue(actionId);
                    }
                }
            }

            if (breakAtNodeType.HasValue && node.Type == breakAtNodeType.Value)
            {
                return;
            }
            if (options?.Scope == Scope.Section && _configuration.SectionEndNodes.Contains(node.Type) && !node.IsRoot)
            {
                return;
            }

            foreach (TreeNode child in node.ChildNodes.ToList())
            {
                CollectDescendants(child, ref queue, options, action, actionId, branchIdToExecuteAction, calculateFlow, flowReferencePoint, breakAtNodeType);
            }
        }

        /// <summary>
        /// Ids are compared only while both elements exist; a deleted element is matched by its
        /// node alone.
        /// </summary>
        private static bool IsSameElement(TreeNode first, TreeNode second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            return first.Element.IsValid() && second.Element.IsValid() && first.Element.Id == second.Element.Id;
        }
    }
}
