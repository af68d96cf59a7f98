/*
 * Models one element of a connected MEP network as a node in a traversal tree, built from the
 * element's end connectors. Assigning Parent sorts the connectors into open, used and input
 * connectors and classifies the node type; CollectChildren creates a child node for each connected
 * neighbour and assigns this node as its parent, which classifies the child. Flow is computed only
 * for straight nodes: from a reference point, from neighbouring nodes, or from the nearest
 * ancestor with known flow. Setting Flow updates FollowsFlow by comparing the flow points to the
 * element's own connector order.
 */
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Models
{
    public partial class TreeNode
    {
        private readonly Document _doc;
        private readonly ITraversalTreeConfiguration _configuration;
        /// <summary>
        /// One millimetre in internal units, the tolerance for matching flow points to connector
        /// origins.
        /// </summary>
        private readonly double _flowTolerance = UnitExtensions.FromMillimeters(1);
        private NodeFlow _flow;
        private TreeNode _parent;
        /// <summary>
        /// CheckIsEndElement reads IsRoot during classification, so a root must have it set before
        /// UpdateConnectorsAndNodeType runs.
        /// </summary>
        public bool IsRoot { get; set; }
        public bool IsEnd { get; set; }
        public bool IsSubBranchStart { get; set; }
        /// <summary>
        /// The setter recalculates FollowsFlow from the current Type. If Flow is set while Type is
        /// still Undefined, FollowsFlow is null.
        /// </summary>
        public NodeFlow Flow
        {
            get => _flow;
            set
            {
                _flow = value;
                FollowsFlow = IsNodeFollowingFlow();
            }
        }
        public bool? FollowsFlow { get; set; }
        public double? BranchId { get; set; }
        /// <summary>
        /// Assigning Parent runs UpdateConnectorsAndNodeType, which sorts connectors relative to
        /// the new parent and classifies the node.
        /// </summary>
        public TreeNode Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                UpdateConnectorsAndNodeType();
            }
        }
        public TreeNodeType Type { get; set; }
        public List<TreeNode> ChildNodes { get; set; } = new List<TreeNode>();
        /// <summary>
        /// Null until Parent is assigned or UpdateConnectorsAndNodeType is called, because the
        /// constructor does not read connectors.
        /// </summary>
        public List<Connector> Connectors { get; private set; }
        /// <summary>
        /// Modify skips an action whose id is already in this queue; a queued null matches a null
        /// id.
        /// </summary>
        public Queue<Guid?> ExecutedActions { get; set; } = new Queue<Guid?>();
        /// <summary>
        /// Filled by SplitConnectors: open connectors have no connected end connector on another
        /// element, and used ones connect to an element other than the parent.
        /// </summary>
        public List<Connector> OpenConnectors { get; } = new List<Connector>();
        public List<Connector> UsedConnectors { get; } = new List<Connector>();
        /// <summary>
        /// The connector leading to the parent. CollectChildren first sets it to the parent's
        /// connector; SplitConnectors then replaces it with this node's own connector when one
        /// connects to the parent element.
        /// </summary>
        public Connector InputConnector { get; set; }
        public Element Element { get; set; }
        /// <summary>
        /// Keeps the element's document so highlight calls can reach its active view; connectors
        /// and type are not computed here.
        /// </summary>
        public TreeNode(Element element, ITraversalTreeConfiguration configuration)
        {
            Element = element;
            _doc = Element.Document;
            _configuration = configuration;
        }

        /// <summary>
        /// Only family instances and MEP curves supply connectors; any other element gets no
        /// children.
        /// </summary>
        public void CollectChildren()
        {
            ConnectorSet connectors;
            switch (Element)
            {
                case FamilyInstance fi:
                    connectors = fi.MEPModel.ConnectorManager.Connectors;
                    break;
                case MEPCurve curve:
                    connectors = curve.ConnectorManager.Connectors;
                    break;
                default:
                    return;
            }

            foreach (Connector inputConnector in connectors)
            {
                var connectedConnector = GetConnectedConnector(inputConnector);
                if (connectedConnector == null)
                {
                    continue;
                }
                // The initializer sets InputConnector before Parent, so the Parent setter can
                // still overwrite it while it classifies the child.
                TreeNode newChild = new TreeNode(connectedConnector.Owner, _configuration)
                {
                    InputConnector = inputConnector,
                    Parent = this,
                };

                if (Parent == null)
                {
                    ChildNodes.Add(newChild);
                    continue;
                }

                // Prevents walking back: for a chain of elements 100, 200, 100, the node for 200
                // skips the neighbour 100 because that is its parent.
                if (Parent.Element.Id.IntegerValue != newChild.Element.Id.IntegerValue)
                {
                    ChildNodes.Add(newChild);
                }
            }
        }

        /// <summary>
        /// Creates an empty queue, passes it by reference together with every option to the
        /// overload that starts at this node, then returns that queue.
        /// </summary>
        internal Queue<TreeNode> CollectDescendants(IModifyOptions options, Action<TreeNode> action = null, Guid? actionId = null, double? branchIdToExecuteAction = null, bool calculateFlow = false, XYZ flowReferencePoint = null, TreeNodeType? breakAtNodeType = null)
        {

            Queue<TreeNode> queue = new Queue<TreeNode>();
            CollectDescendants(this, ref queue, options, action, actionId, branchIdToExecuteAction, calculateFlow, flowReferencePoint, breakAtNodeType);
            return queue;
        }

        /// <summary>
        /// Only straight and unconverted straight nodes get a flow. A start straight takes its flow
        /// from the reference point or from its neighbours; any other straight takes it from an
        /// ancestor's flow.
        /// </summary>
        private NodeFlow CalculateFlow(TreeNode node, XYZ flowReferencePoint = null)
        {
            if (node.Type != TreeNodeType.Straight && node.Type != TreeNodeType.UnconvertedStraight)
            {
                return null;
            }

            if (IsStartStraight(node))
            {
                return StartNodeGetFlow(node, flowReferencePoint);
            }

            return CalculateNodeFlow(node);
        }
        /// <summary>
        /// A start straight is either a root with no parent or the child of a root that is also an
        /// end.
        /// </summary>
        private bool IsStartStraight(TreeNode node)
        {
            if (node.Parent == null && node.IsRoot)
            {
                return true;
            }
            if (node.Parent != null && node.Parent.IsRoot && node.Parent.IsEnd)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Walks up through at most 100 ancestors, skipping non-straight nodes and straights that
        /// have no flow yet. Once the walk passes the top, the null-conditional checks keep parent
        /// null until the cap is reached, so the result is null.
        /// </summary>
        private NodeFlow CalculateNodeFlow(TreeNode node)
        {
            if (node.Parent == null)
            {
                return null;
            }
            var points = node.Connectors.Select(c => c.Origin).ToList();
            TreeNode parent = node.Parent;
            int i = 0;
            while (true)
            {
                i++;
                if (i > 100)
                {
                    return null;
                }
                if (parent?.Type != TreeNodeType.Straight && parent?.Type != TreeNodeType.UnconvertedStraight)
                {
                    parent = parent?.Parent;
                    continue;
                }
                if (parent?.Flow == null)
                {
                    parent = parent?.Parent;
                    continue;
                }
                else
                {
                    break;
                }
            }
            // The start is the point GetClosest picks for the ancestor's flow end, and the end is
            // the first other point in the list; XYZ is compared by reference here.
            XYZ startPoint = points.GetClosest(parent.Flow.EndPoint);
            if (startPoint != null)
            {
                return new NodeFlow(startPoint, points.FirstOrDefault(p => p != startPoint));
            }
            return null;
        }
        /// <summary>
        /// Tried in order: the reference point, the node's open connectors, an end node among its
        /// neighbours, and finally the first neighbour that is not straight or a union and yields a
        /// flow.
        /// </summary>
        private NodeFlow StartNodeGetFlow(TreeNode startNode, XYZ flowReferencePoint = null)
        {
            if (flowReferencePoint != null)
            {
                return StartNodeGetFlowUsingReferencePoint(startNode, flowReferencePoint);
            }
            var childrenAndParent = startNode.ChildNodes.ToList();
            if (startNode.OpenConnectors.Any())
            {
                // With two free ends, the first is the start and the last is the end. With one
                // free end, the first used connector, else the input connector, is the end. With
                // no used and no input connector, the result is null.
                var start = startNode.OpenConnectors.FirstOrDefault().Origin;
                XYZ end = null;
                if (startNode.OpenConnectors.Count() > 1)
                {
                    end = startNode.OpenConnectors.LastOrDefault().Origin;
                }
                else
                {
                    var connectors = startNode.UsedConnectors.ToList();
                    if (startNode.InputConnector != null)
                    {
                        connectors.Add(startNode.InputConnector);
                    }
                    if (connectors.Any())
                    {
                        end = connectors.FirstOrDefault().Origin;
                    }
                    else
                    {
                        return null;
                    }
                }

                return new NodeFlow(start, end);
            }

            // The parent is appended after the children, so a child end node is preferred over an
            // end parent.
            if (startNode.Parent != null)
            {
                childrenAndParent.Add(startNode.Parent);
            }
            TreeNode checkedNode = childrenAndParent.FirstOrDefault(n => n.IsEnd);

            if (checkedNode != null)
            {
                return GetStartNodeFlowFromOtherNode(startNode, checkedNode);
            }

            foreach (TreeNode child in childrenAndParent)
            {
                if (child.Type != TreeNodeType.UnconvertedStraight
                    && child.Type != TreeNodeType.Straight
                    && child.Type != TreeNodeType.Union)
                {
                    NodeFlow flow = GetStartNodeFlowFromOtherNode(startNode, child);
                    if (flow != null)
                    {
                        return flow;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// GetConnectorConnectedToNode returns the start node's own connector that touches the
        /// given neighbour; the flow runs from that connector to the opposite connector on the
        /// start node.
        /// </summary>
        private NodeFlow GetStartNodeFlowFromOtherNode(TreeNode startNode, TreeNode node)
        {
            ConnectorSet connectors = node.Element.CollectConnectors(ConnectorType.End);
            Connector startConnector = GetConnectorConnectedToNode(startNode, connectors);
            if (startConnector == null)
            {
                return null;
            }
            ConnectorSet startNodeConnectors = startNode.Element.CollectConnectors(ConnectorType.End);
            Connector endConnector = GetEndConnector(startNode, startConnector, startNodeConnectors);
            if (startConnector != null && endConnector != null)
            {
                return new NodeFlow(startConnector.Origin, endConnector.Origin);
            }
            return null;
        }

        /// <summary>
        /// With fewer than two end connectors there is no other point, so end is null and the
        /// result is null.
        /// </summary>
        private NodeFlow StartNodeGetFlowUsingReferencePoint(TreeNode startNode, XYZ flowReferencePoint)
        {
            var startEndpoints = startNode.Element.CollectConnectors(ConnectorType.End).GetEnumerator();
            List<XYZ> points = new List<XYZ>();
            while (startEndpoints.MoveNext())
            {
                Connector connector = startEndpoints.Current as Connector;
                if (connector.ConnectorType == ConnectorType.End)
                {
                    points.Add(connector.Origin);
                }
            }

            var start = points.GetClosest(flowReferencePoint);
            var end = points.FirstOrDefault(p => p != start);
            if (start == null || end == null)
            {
                return null;
            }
            return new NodeFlow(start, end);
        }

        /// <summary>
        /// Returns the connector opposite the start connector by id: ids 1 and 2 swap on a
        /// Straight, ids 0 and 1 on an UnconvertedStraight. Any other id or type gives null.
        /// </summary>
        private Connector GetEndConnector(TreeNode startNode, Connector startConnector, ConnectorSet startNodeConnectors)
        {
            if (startNode.Type == TreeNodeType.Straight)
            {
                switch (startConnector.Id)
                {
                    case 1:
                        return startNodeConnectors.GetConnector(2);
                    case 2:
                        return startNodeConnectors.GetConnector(1);
                    default:
                        break;
                }
            }
            else if (startNode.Type == TreeNodeType.UnconvertedStraight)
            {
                switch (startConnector.Id)
                {
                    case 0:
                        return startNodeConnectors.GetConnector(1);
                    case 1:
                        return startNodeConnectors.GetConnector(0);
                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the references of each given connector and returns the first referenced connector
        /// owned by node's element, which is node's own connector. With disconnect set, the link is
        /// broken before that connector is returned. Returns null when nothing matches and throws
        /// on null arguments.
        /// </summary>
        public static Connector GetConnectorConnectedToNode(TreeNode node, ConnectorSet connectors, bool disconnect = false)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (connectors == null)
            {
                throw new ArgumentNullException("connectors");
            }

            foreach (Connector connector in connectors)
            {
                var allRefs = connector.AllRefs;
                if (allRefs.Size == 0)
                {
                    continue;
                }

                foreach (Connector refConnector in allRefs)
                {
                    if (refConnector == null || refConnector.Owner.Id.IntegerValue != node.Element.Id.IntegerValue)
                    {
                        continue;
                    }

                    if (disconnect)
                    {
                        connector.DisconnectFrom(refConnector);
                    }
                    return refConnector;
                }
            }
            return null;
        }
        /// <summary>
        /// Does nothing when the document has no active view. Without settings, the element is
        /// drawn halftone.
        /// </summary>
        public void HighlightNode(OverrideGraphicSettings overrideGraphicSettings = null)
        {
            View activeView = _doc.ActiveView;
            if (activeView == null)
            {
                return;
            }
            OverrideGraphicSettings settings;
            if (overrideGraphicSettings == null)
            {
                settings = new OverrideGraphicSettings();
                settings.SetHalftone(true);
            }
            else
            {
                settings = overrideGraphicSettings;
            }
            activeView.SetElementOverrides(Element.Id, settings);
        }

        /// <summary>
        /// Applying fresh OverrideGraphicSettings clears any override for the element in the active
        /// view.
        /// </summary>
        public void ResetNodeOverrides()
        {
            View activeView = _doc.ActiveView;
            OverrideGraphicSettings settings = new OverrideGraphicSettings();
            activeView.SetElementOverrides(Element.Id, settings);
        }

        /// <summary>
        /// A connector whose connected end connector belongs to the parent becomes InputConnector
        /// and is not counted as used. On a root every connected connector counts as used.
        /// </summary>
        private void SplitConnectors(Connector connector)
        {
            Connector connectedConnector = GetConnectedConnector(connector);
            if (connectedConnector == null)
            {
                OpenConnectors.Add(connector);
                return;
            }

            if (_parent != null)
            {
                if (connectedConnector.Owner.Id == _parent.Element.Id)
                {
                    InputConnector = connector;
                    return;
                }
                UsedConnectors.Add(connector);
            }
            else
            {
                UsedConnectors.Add(connector);
            }
        }
        /// <summary>
        /// Throws when the element yields no connector set. Type is only worked out while it is
        /// still Undefined, because GetNodeType returns any other existing value.
        /// </summary>
        public void UpdateConnectorsAndNodeType()
        {
            var connectors = Element.CollectConnectors(ConnectorType.End) ?? throw new InvalidOperationException($"Can't obtain connectors for element with Id: {Element.Id}");
            Connectors = connectors.Cast<Connector>().ToList();
            foreach (Connector connector in Connectors)
            {
                SplitConnectors(connector);
            }
            Type = GetNodeType();
        }

        /// <summary>
        /// Order matters. IsEnd is set first as a side effect. An unconverted straight also passes
        /// the union and straight checks, so it must come first, and a union is itself a straight.
        /// With UnionMaxLength 10, an element with two opposite connectors 8 mm apart is a Union
        /// and one 12 mm apart is a Straight, unless it is a cable tray, which is
        /// UnconvertedStraight.
        /// </summary>
        private TreeNodeType GetNodeType()
        {
            if (Type != TreeNodeType.Undefined)
            {
                return Type;
            }
            if (CheckIsEndElement())
            {
                IsEnd = true;
            }
            if (CheckIsUnconvertedStraightElement())
            {
                return TreeNodeType.UnconvertedStraight;
            }
            if (CheckIsUnionElement())
            {
                return TreeNodeType.Union;
            }
            if (CheckIsJunctionElement())
            {
                return TreeNodeType.Junction;
            }
            if (CheckIsStraightElement())
            {
                return TreeNodeType.Straight;
            }
            if (CheckIsChangeDirectionElement())
            {
                return TreeNodeType.ChangeDirection;
            }
            return TreeNodeType.Other;
        }

        private bool CheckIsUnconvertedStraightElement()
        {
            bool isStraight = false;
            // Requires exactly two connectors, cable tray category and Opposite connector
            // directions.
            if (Connectors.Count() == 2 && Element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
            {
                var vectors = Connectors.Select(c => c.CoordinateSystem.BasisZ).ToList();
                VectorRelation vectorRelation = vectors[0].RelationToVector(vectors[1]);
                if (vectorRelation == VectorRelation.Opposite)
                {
                    isStraight = true;
                }
            }
            return isStraight;
        }
        private bool CheckIsUnionElement()
        {
            if (CheckIsStraightElement())
            {
                // UnionMaxLength is held in millimetres and converted before the distance between
                // the two connector origins is compared.
                double unionMaxLength = UnitExtensions.FromMillimeters(_configuration.UnionMaxLength);
                if (Connectors[0].Origin.DistanceTo(Connectors[1].Origin) <= unionMaxLength)
                {
                    return true;
                }
            }
            return false;
        }
        private bool CheckIsStraightElement()
        {
            if (Connectors.Count() != 2)
            {
                return false;
            }

            List<XYZ> vectors = Connectors.Select(c => c.CoordinateSystem.BasisZ).ToList();
            VectorRelation vectorRelation = vectors[0].RelationToVector(vectors[1]);
            if (vectorRelation == VectorRelation.Opposite)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Directions in a Parpendicular relation qualify at once. Otherwise the angle between
        /// them, in degrees, must lie within the configured range, inclusive at both ends: with 50
        /// and 150, 135 qualifies while 45 and 160 do not.
        /// </summary>
        private bool CheckIsChangeDirectionElement()
        {
            if (Connectors.Count != 2)
            {
                return false;
            }
            List<XYZ> vectors = Connectors.Select(c => c.CoordinateSystem.BasisZ).ToList();
            VectorRelation vectorRelation = vectors[0].RelationToVector(vectors[1]);
            if (vectorRelation == VectorRelation.Parpendicular)
            {
                return true;
            }

            var angle = Connectors[0].CoordinateSystem.BasisZ.AngleTo(Connectors[1].CoordinateSystem.BasisZ).ToDegrees();

            return angle <= _configuration.ChangeDirectionMaxAngle && angle >= _configuration.ChangeDirectionMinAngle;
        }

        /// <summary>
        /// Counts exclude InputConnector. A junction is an end when exactly two of its connectors
        /// are open. A non-root is an end with no other connectors, or with a single one that is
        /// open: open 1 and used 0 gives true, used 1 gives false, and open 2 gives false. A root
        /// is an end only without a parent, with one used connector and at most one open one.
        /// </summary>
        private bool CheckIsEndElement()
        {
            if (CheckIsJunctionElement())
            {
                return OpenConnectors.Count == 2;
            }

            if (IsRoot == false)
            {
                return (UsedConnectors.Count == 0 || OpenConnectors.Count == 1) && !(UsedConnectors.Count + OpenConnectors.Count > 1);
            }
            else
            {
                return Parent == null && ((UsedConnectors.Count == 1 && OpenConnectors.Count == 0) || (UsedConnectors.Count == 1 && OpenConnectors.Count == 1));
            }
        }

        private bool CheckIsJunctionElement()
        {
            return Connectors.Count() >= 3;
        }

        /// <summary>
        /// Returns the first End-type connector in the references that belongs to a different
        /// element, or null for a free end or when only same-element or non-End references exist.
        /// </summary>
        private Connector GetConnectedConnector(Connector connector)
        {
            Connector result = null;
            var allRefs = connector.AllRefs;
            foreach (Connector otherConnector in allRefs)
            {
                if (otherConnector.ConnectorType != ConnectorType.End)
                {
                    continue;
                }
                if (otherConnector.Owner.Id == connector.Owner.Id)
                {
                    continue;
                }
                result = otherConnector;
                break;
            }
            return result;
        }

        /// <summary>
        /// Runs the action on this node unless its id is already queued; it does not record the id
        /// itself.
        /// </summary>
        public void Modify(Action<TreeNode> action, Guid? actionGuid = null)
        {
            if (ExecutedActions.Contains(actionGuid))
            {
                return;
            }

            action(this);
        }

        /// <summary>
        /// Both flow points must lie within 1 mm of the element's connector origins, in order: ids
        /// 1 then 2 on a Straight, 0 then 1 on an UnconvertedStraight. A reversed flow therefore
        /// gives false, and other types give null.
        /// </summary>
        private bool? IsNodeFollowingFlow()
        {
            if (_flow == null)
            {
                return null;
            }
            if (Type == TreeNodeType.Straight || Type == TreeNodeType.UnconvertedStraight)
            {
                if (Type == TreeNodeType.Straight)
                {
                    ConnectorSet connectorSet = Element.CollectConnectors(ConnectorType.End);
                    XYZ trayFlowStart = connectorSet.GetConnector(1).Origin;
                    XYZ trayFlowEnd = connectorSet.GetConnector(2).Origin;

                    bool isStartOk = _flow.StartPoint.IsAlmostEqualTo(trayFlowStart, _flowTolerance);
                    bool isEndOk = _flow.EndPoint.IsAlmostEqualTo(trayFlowEnd, _flowTolerance);

                    return isStartOk && isEndOk;
                }
                if (Type == TreeNodeType.UnconvertedStraight)
                {
                    ConnectorSet connectorSet = Element.CollectConnectors(ConnectorType.End);
                    XYZ trayFlowStart = connectorSet.GetConnector(0).Origin;
                    XYZ trayFlowEnd = connectorSet.GetConnector(1).Origin;

                    bool isStartOk = _flow.StartPoint.IsAlmostEqualTo(trayFlowStart, _flowTolerance);
                    bool isEndOk = _flow.EndPoint.IsAlmostEqualTo(trayFlowEnd, _flowTolerance);

                    return isStartOk && isEndOk;
                }
            }
            return null;
        }
    }
}
