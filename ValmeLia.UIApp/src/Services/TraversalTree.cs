/*
 * Builds and walks a tree of TreeNode objects that starts at one Revit element, and picks the node
 * from which a modification run should begin. The public Traverse walks depth-first from Root,
 * filling the shared Nodes queue once per element id and optionally applying an action to each
 * node. GetTreeStartNode builds a separate TraversalTree over the element's network and gathers
 * end candidates. It then chooses either the end with the shortest summed section length from the
 * root (GetClosestEndNode with GetSectionsTotalLength) or the valid end with the smallest element
 * id. SplitTree tags the root's collected descendants with branch id 0, records the id in
 * _branchesIds and continues from a trailing junction. Traverse with a null Root leaves Nodes
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Services;

public partial class TraversalTree : ITraversalTree
{
    /// <summary>
    /// Branch ids already handed out by AssignBranchId; an id is added only the first time it is
    /// assigned.
    /// </summary>
    private List<double> _branchesIds = new();
    private readonly ITraversalTreeConfiguration _config;
    private int _curSubBranchId;
    /// <summary>
    /// Visit-order result of the last public Traverse call; it is cleared at its start and then
    /// filled by reference in the recursive overload.
    /// </summary>
    private Queue<TreeNode> _nodes = new();
    private TreeNode _root;
    private bool _treeSplitted;

    public TraversalTree(ITraversalTreeConfiguration configuration)
    {
        _config = configuration;
    }

    public TreeNode Root
    {
        get => _root;
        private set => _root = value;
    }

    public Queue<TreeNode> Nodes
    {
        get => _nodes;
        set => _nodes = value;
    }

    /// <summary>
    ///     Performs <see cref="TreeNode" /> tree traversal
    /// </summary>
    /// <param name="options">Modification options supplying a scope</param>
    /// <param name="action">Action to modify each element which type can be set by user</param>
    public void Traverse(IModifyOptions options, Action<TreeNode> action = null)
    {
        // Clearing first matters because the recursive walk treats any element already in the
        // queue as visited, so leftovers from an earlier walk would cut this one short.
        if (_nodes.Any())
        {
            _nodes.Clear();
        }

        // One new Guid per walk is handed to every Modify call, so all nodes changed in this walk
        // share the same action id.
        Traverse(options, _root, ref _nodes, action, Guid.NewGuid());
    }

    /// <summary>
    /// Pre-order depth-first walk: each node is queued and modified before its children, so the
    /// queue holds the root, then each child subtree in ChildNodes order. It returns the same queue
    /// it was given.
    /// </summary>
    private Queue<TreeNode> Traverse(IModifyOptions options, TreeNode elementNode, ref Queue<TreeNode> nodes,
        Action<TreeNode> action = null, Guid? actionId = null)
    {
        if (elementNode == null)
        {
            return nodes;
        }

        // The visited check compares element ids with a linear scan, so a second node for an
        // element already queued is dropped together with everything below it.
        var containSameElement = nodes.Any(n => n.Element.Id == elementNode.Element.Id);
        if (containSameElement)
        {
            return nodes;
        }

        nodes.Enqueue(elementNode);

        if (action != null)
        {
            elementNode.Modify(action, actionId);
        }

        // Children are collected only after the node is queued and modified, so the network is
        // discovered step by step as the walk goes deeper.
        elementNode.CollectChildren();

        // if scope is Section and node type is in end node list, except root(in that case section start node)
        if (options.Scope == Scope.Section && _config.SectionEndNodes.Contains(elementNode.Type) && !elementNode.IsRoot)
        {
            return nodes;
        }

        if (elementNode.ChildNodes.Count == 0)
        {
            return nodes;
        }

        foreach (var child in elementNode.ChildNodes)
        {
            Traverse(options, child, ref nodes, action, actionId);
        }

        return nodes;
    }

    /// <summary>
    /// Gives the direction through a straight segment: the start is whichever of its two end points
    /// GetClosest picks for flowReferencePoint, and the end is the other one. Any other node type
    /// yields null.
    /// </summary>
    private NodeFlow? CalculateFlowSingleElement(TreeNode node, XYZ flowReferencePoint)
    {
        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }

        if (node.Type != TreeNodeType.Straight && node.Type != TreeNodeType.UnconvertedStraight)
        {
            return null; // Not a rectangular flow Element, return null
        }

        XYZ? p1 = null;
        XYZ? p2 = null;

        // Unconverted straights are read from the two ends of their location curve, converted ones
        // from the origins of connectors 1 and 2.
        if (node.Type == TreeNodeType.UnconvertedStraight)
        {
            var locationCurve = node.Element.Location as LocationCurve;
            var curve = locationCurve.Curve;

            p1 = curve.GetEndPoint(0);
            p2 = curve.GetEndPoint(1);
        }
        else if (node.Type == TreeNodeType.Straight)
        {
            var connectors = node.Element.CollectConnectors();

            p1 = connectors.GetConnector(1).Origin;
            p2 = connectors.GetConnector(2).Origin;
        }

        var candidatePoints = new[] { p1, p2 };

        var startPoint = candidatePoints.GetClosest(flowReferencePoint);
        // When no candidate differs from startPoint, endPoint is null and the null check below
        // returns null.
        var endPoint = candidatePoints.FirstOrDefault(p => p != startPoint);

        if (startPoint == null || endPoint == null)
        {
            return null; // Not a rectangular flow Element, return null
        }

        return new NodeFlow(startPoint, endPoint);
    }


    /// <summary>
    /// Treats a lone element as a parentless node. Flow is set only when calculateFlow is true and
    /// a reference point is given, and the action runs once, without an action id, after the
    /// connectors are refreshed.
    /// </summary>
    private void ModifySingleElement(Element root, Action<TreeNode> action, bool calculateFlow,
        XYZ? flowReferencePoint = null)
    {
        var rootNode = new TreeNode(root, _config)
        {
            Parent = null // Start node need to be null
        };

        if (calculateFlow && flowReferencePoint != null)
        {
            rootNode.Flow = CalculateFlowSingleElement(rootNode, flowReferencePoint);
        }

        if (action != null)
        {
            // Refresh connectors to avoid issues, e.g fittings on passive measures 
            rootNode.UpdateConnectorsAndNodeType();
            rootNode.Modify(action);
        }
    }

    /// <summary>
    /// Checks its arguments and passes all of them on to node.CollectDescendants. GetClosestEndNode
    /// relies on this to receive each visited node through action.
    /// </summary>
    private void CollectNodes(TreeNode node, Action<TreeNode> action, Guid actionId, IModifyOptions? options,
        double? branchIdToExecuteAction = null, bool calculateFlow = false, XYZ? flowReferencePoint = null)
    {
        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }

        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (!Guid.TryParse(actionId.ToString(), out _))
        {
            throw new ArgumentException("Action Guid have to be valid.");
        }

        // all children until target
        node.CollectDescendants(options, action, actionId, branchIdToExecuteAction, calculateFlow,
            flowReferencePoint);
    }

    /// <summary>
    /// Picks where a modification should begin for element; null means no start could be chosen. In
    /// the simple cases a fresh node for element itself is returned: with SingleElement or
    /// Undefined scope, or with no ordering, a non-Section scope and an Undefined filter. Unordered
    /// Section scope also returns element itself unless it is a change of direction or a junction,
    /// which gives null. Every other case traverses the whole reachable network, collects end
    /// candidates, filters them by family name and selects one by startFilter.
    /// </summary>
    public TreeNode? GetTreeStartNode(Element element, IModifyOptions options,
        TreeStart startFilter, IEnumerable<string>? familyNameFilters = null)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        if (options.ModifyInOrder && startFilter == TreeStart.Undefined)
        {
            throw new ArgumentException("Start filter have to be specified when modifying in order", nameof(startFilter));
        }

        if (!options.ModifyInOrder &&
            options.Scope != Scope.Section && startFilter == TreeStart.Undefined)
        {
            return new TreeNode(element, _config);
        }

        if (options.Scope == Scope.SingleElement || options.Scope == Scope.Undefined)
        {
            return new TreeNode(element, _config);
        }

        // if we are in section scope, have to early exit if element is not
        // the firts one 
        if (options.Scope == Scope.Section)
        {
            var start = new TreeNode(element, _config)
            {
                Parent = null
            };

            // A section cannot start at a change of direction or a junction, so no start node is
            // returned.
            if (start.Type == TreeNodeType.ChangeDirection || start.Type == TreeNodeType.Junction)
            {
                return null;
            }
            if (!options.ModifyInOrder)
            {
                return start;
            }


        }

        // collect all elements
        var tree = new TraversalTree(_config);
        // A separate tree is used so that this instance's Root and Nodes are not changed by the
        // lookup.
        tree.Root = tree.CreateRootNode(element);
        // No action is passed, so this walk only discovers nodes.
        tree.Traverse(options);

        // if only start element, return itself
        if (tree.Nodes.Count == 1)
        {
            // A single node means element reached no neighbours, so element is its own start.
            return tree.Nodes.FirstOrDefault();
        }

        // collect end/closed elements
        var closedEnds = new List<TreeNode?>();
        if (options.Scope == Scope.Section)
        {
            if (options.ModifyInOrder)
            {
                // Straight or unconverted straight nodes count when they are ends or touch an end or
                // a section end node; one node can be added once per matching neighbour, so the list
                // may hold duplicates.
                foreach (var endNode in tree.Nodes)
                {
                    if (endNode.Type == TreeNodeType.Straight || endNode.Type == TreeNodeType.UnconvertedStraight)
                    {
                        if (endNode.IsEnd)
                        {
                            closedEnds.Add(endNode);
                        }

                        var neighbours = endNode.ChildNodes.ToList();
                        if (endNode.Parent != null)
                        {
                            neighbours.Add(endNode.Parent);
                        }

                        foreach (var child in neighbours)
                        {
                            if (child.IsEnd || _config.SectionEndNodes.Contains(child.Type))
                            {
                                closedEnds.Add(endNode);
                            }
                        }
                    }
                }
            }
            else
            {
                // Unordered Section scope keeps every end node and every node whose type ends a
                // section.
                closedEnds = tree.Nodes.ToList()
                    .Where(n => n.IsEnd ||
                                _config.SectionEndNodes.Any(type => type == n.Type)).ToList();
            }
        }
        else
        {
            // Outside Section scope only nodes flagged IsEnd are candidates.
            closedEnds = tree.Nodes.ToList().Where(n => n.IsEnd).ToList();
        }

        if (!closedEnds.Any())
        {
            // With no candidate, the root of the lookup tree, built from element, becomes the
            // start.
            return tree.Root;
        }


        // include root
        if (IsRootEndElement(tree.Root))
        {
            if (startFilter == TreeStart.Closest && element.Id == tree.Root.Element.Id)
            {
                return tree.Root;
            }

            closedEnds.Add(tree.Root);
        }


        // if target element is the end, it has highest priority
        if (closedEnds.Any(e => e.Element.Id == element.Id))
        {
            // Matching is by element id, and FirstOrDefault takes the first of any duplicate
            // entries.
            return closedEnds.FirstOrDefault(e => e.Element.Id == element.Id);
        }

        // The family filter is a case-insensitive substring match, and an end is kept if its
        // family name contains any filter: the filter "elbow" keeps an end whose family is "Elbow
        // 90". When no end matches, the list is left empty.
        if (familyNameFilters != null && familyNameFilters.Count() >= 1)
        {
            closedEnds = closedEnds.Where(end => familyNameFilters.Any(f =>
                end.Element.GetFamilyName().ToLower().Contains(f.ToLower()))).ToList();
        }

        switch (startFilter)
        {
            case TreeStart.Closest:
                return GetClosestEndNode(tree.Root, closedEnds, options);
            case TreeStart.Youngest:
                // Takes the valid end with the smallest integer element id; duplicate entries do
                // not change the result, and an empty list gives null.
                return closedEnds
                    .Where(n => n.Element
                        .IsValid()).OrderBy(n =>
                        n.Element.Id.IntegerValue)
                    .FirstOrDefault();
            case TreeStart.Undefined:
                break;
        }

        return null;
    }

    /// <summary>
    /// Walks every descendant of root and cuts the path into sections that run between the root,
    /// junctions and ends, adding each element's length to the current section. When an end is
    /// reached, its distance is its section's length plus the lengths of the parent sections
    /// chained back through junctions. The end with the smallest distance wins, and root is
    /// returned when no end is met.
    /// </summary>
    private TreeNode GetClosestEndNode(TreeNode root, List<TreeNode?> ends, IModifyOptions options)
    {
        var sections = new List<TreeSection>();
        var endNodes = new List<(TreeNode node, double length)>();

        var currentSection = new TreeSection
        {
            EndNode = null,
            Length = 0
        };
        currentSection.SetStartNode(root);
        currentSection.Length = root.Element.GetLength();
        CollectNodes(root,
            node =>
            {
                // A new section starts without a start node. It takes the node's parent as its
                // start once that parent is the root or the end node of a finished section.
                if (currentSection.StartNode == null)
                {
                    FindSectionStart(node, sections, currentSection);
                }

                if (currentSection.StartNode?.Element.Id.IntegerValue == node.Element.Id.IntegerValue ||
                    currentSection.EndNode?.Element.Id.IntegerValue == node.Element.Id.IntegerValue)
                {
                    return; // prevent from collecting Element twice (but only from same section)
                }


                var length = node.Element.GetLength();
                currentSection.Length += length;

                // An end closes the section, and the end is recorded with its full path length
                // back to the root.
                if (node.IsEnd)
                {
                    // end
                    currentSection.SetEndNode(node);
                    sections.Add(currentSection);

                    double sectionsLength = currentSection.Length;
                    sectionsLength += GetSectionsTotalLength(sections, currentSection);

                    endNodes.Add((node, sectionsLength));
                    // The following node fills this empty section's start through
                    // FindSectionStart.
                    currentSection = new TreeSection();
                }
                else if (node.Type == TreeNodeType.Junction)
                {
                    if (currentSection.StartNode == null)
                    {
                        currentSection.SetStartNode(node);
                    }
                    else
                    {
                        currentSection.SetEndNode(node);
                        sections.Add(currentSection);
                        currentSection = new TreeSection();
                    }
                }
            }, default, options);


        if (!endNodes.Any())
        {
            return root;
        }

        // The shortest accumulated length wins; OrderBy is stable, so ties keep the end found
        // first in visit order.
        return endNodes.OrderBy(n => n.length).FirstOrDefault().node;
    }


    /// <summary>
    /// Sets a start only after at least one section is finished: the parent becomes the start when
    /// it is the root or the end node of a finished section, and its length is added to the
    /// section. Otherwise StartNode stays null and the next visited node tries again.
    /// </summary>
    private void FindSectionStart(TreeNode node, List<TreeSection> sections, TreeSection currentSection)
    {
        if (node.Parent == null || !sections.Any())
        {
            return;
        }

        if (node.Parent.IsRoot)
        {
            currentSection.StartNode = node.Parent;
            currentSection.Length += currentSection.StartNode.Element.GetLength();
            return;
        }

        var possibleSectionStarts = sections.Select(s => s.EndNode)
            .Select(n => n.Element.Id.IntegerValue);

        if (!possibleSectionStarts.Any())
        {
            return;
        }

        if (possibleSectionStarts.Contains(node.Parent.Element.Id.IntegerValue))
        {
            currentSection.StartNode = node.Parent;
            currentSection.Length += currentSection.StartNode.Element.GetLength();
        }
    }

    /// <summary>
    /// Adds up the lengths of the parent sections of currentSection, following its start junction
    /// to the section that ended there and recursing from that section. Only a section that starts
    /// at a junction looks further back.
    /// </summary>
    private double GetSectionsTotalLength(List<TreeSection> sections, TreeSection currentSection)
    {
        double length = 0;

        if (sections == null)
        {
            return length;
        }

        if (!sections.Any() || currentSection == null)
        {
            return length; // This is root element which not have any modification
        }

        if (currentSection.StartNode == null)
        {
            return length;
        }

        var copySections = sections.ToList();
        if (currentSection.StartNode.Type == TreeNodeType.Junction)
        {
            // The parent section is found by comparing node references, not element ids.
            var sectionParent = copySections.FirstOrDefault(s => s.EndNode == currentSection.StartNode);
            if (sectionParent == null)
            {
                return length;
            }

            length += sectionParent.Length;
            // The junction's length was added both to the parent section, where it was the last
            // element, and to the child section through FindSectionStart, so it is removed once.
            // For example, a parent section of 10 that ends in a junction of 1, followed by a
            // child section of 4 that starts at that junction, gives 4 + 10 - 1 = 13 at the
            // child's end.
            length -= sectionParent.EndNode.Element.GetLength();
            copySections.Remove(sectionParent);

            length += GetSectionsTotalLength(sections, sectionParent);
        }

        return length;
    }

    /// <summary>
    /// True only when the root has exactly one used connector and at most one open connector, for
    /// example one used and one open, or one used and none.
    /// </summary>
    private static bool IsRootEndElement(TreeNode rootNode)
    {
        if (rootNode == null)
        {
            return false;
        }

        if (rootNode.UsedConnectors.Count + rootNode.OpenConnectors.Count > 2)
        {
            return false; // Root node can't be end
        }

        if (rootNode.UsedConnectors.Count != 1 || rootNode.OpenConnectors.Count > 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Gets tree start <see cref="Element" /> from given <see cref="TreeNode" />
    /// </summary>
    /// <param name="element"><see cref="Element" /> to retrieve tree node</param>
    /// <param name="options">Modification options supplying a scope</param>
    /// <param name="startFilter">Start filter</param>
    /// <param name="familyNameFilters">Family names</param>
    /// <returns></returns>
    public Element? GetTreeStartElement(Element element, IModifyOptions options,
        TreeStart startFilter, IEnumerable<string>? familyNameFilters = null)
    {
        return GetTreeStartNode(element, options, startFilter, familyNameFilters)?.Element;
    }

    /// <summary>
    ///     Slit <see cref="TreeNode" /> tree into primary branch and sub branches
    /// </summary>
    /// <param name="options"></param>
    public void SplitTree(IModifyOptions options)
    {
        var junctions = _root.CollectDescendants(options, null, null,
            null, false, null, TreeNodeType.Junction);

        AssignBranchId(junctions, 0);

        var junction = GetJunction(junctions);

        if (junction == null)
        {
            // no subbranches
            return;
        }

        if (!junction.ChildNodes.Any())
        {
            return;
        }

        SplitTree(junction, options, 0);
    }

    /// <summary>
    /// Returns the queue's last node only when it is a junction; an empty queue or any other last
    /// type gives null.
    /// </summary>
    private TreeNode? GetJunction(Queue<TreeNode> nodes)
    {
        if (nodes.Count == 0)
        {
            return null;
        }

        if (nodes.Last().Type != TreeNodeType.Junction)
        {
            return null;
        }

        return nodes.Last();
    }

    //[region] Sub function

    /// <summary>
    ///     Extracts master (base) branch section and subsequent one subbranch from provided junction
    /// </summary>
    /// <param name="junction">Junction <see cref="TreeNode" /> found in <see cref="TreeNode" /> tree</param>
    /// <param name="options"></param>
    /// <param name="masterBranchSection"><see cref="Queue{TreeNode}" /> containing found master branch section</param>
    /// <param name="subBranch"><see cref="Queue{TreeNode}" /> containing found subbranche</param>
    private void GetSubBranches(TreeNode junction, IModifyOptions options,
        out Queue<TreeNode> masterBranchSection, out Queue<TreeNode>? subBranch)
    {
        masterBranchSection = new Queue<TreeNode>();
        subBranch = new Queue<TreeNode>();

        var queues = junction.ChildNodes
            .Select(n => n.CollectDescendants(options)).ToList();

        if (!queues.Any())
        {
            return;
        }

        queues = queues.OrderByDescending(b => b.Count).ToList();

        var firstBranch = queues[0].Peek(); //  Get branch main element

        masterBranchSection = firstBranch
            .CollectDescendants(options, null, null, null, false, null,
                TreeNodeType.Junction); // kind of clone
        if (queues.Count > 1)
        {
            subBranch = queues[1];
        }
    }


    /// <summary>
    /// Branches are equal when they have the same length and the same element id at every position,
    /// so order matters: ids [1, 2] and [2, 1] differ.
    /// </summary>
    public bool CompareBranches(List<TreeNode> list1, List<TreeNode> list2)
    {
        // Check branches have same number of elements
        if (list1.Count != list2.Count)
        {
            return false;
        }

        for (var i = 0; i < list1.Count; i++)
        {
            if (list1[i].Element.Id.IntegerValue != list2[i].Element.Id.IntegerValue)
            {
                return false;
            }
        }

        return true;
    }

    //[region] utile    ==================================================================

    /// <summary>
    ///     Assign same branch integer value to <see cref="TreeNode" /> for faster Element filtering
    /// </summary>
    /// <param name="branch"><see cref="TreeNode" /> elements to assign branch id</param>
    /// <param name="id">Branch id</param>
    private void AssignBranchId(Queue<TreeNode> branch, double id)
    {
        // Only the first node is checked: a leading junction that is not an end is removed and
        // keeps whatever branch id it already had.
        if (branch.Peek().Type == TreeNodeType.Junction && !branch.Peek().IsEnd) // No junction in branch
        {
            branch.Dequeue();
        }

        // Every remaining node, including later junctions, gets the id.
        branch.ToList().ForEach(n => n.BranchId = id);

        if (!_branchesIds.Contains(id))
        {
            _branchesIds.Add(id);
        }
    }

    /// <summary>
    ///     Creates and overrides Root <see cref="TreeNode" />
    /// </summary>
    /// <param name="root">Element from wich to create root</param>
    private TreeNode CreateRootNode(Element root)
    {
        if (root == null)
        {
            throw new NullReferenceException("In order create root of the tree, you need to provide Elemenet as source");
        }

        return new TreeNode(root, _config)
        {
            IsRoot = true, Parent = null
        };
    }
}
