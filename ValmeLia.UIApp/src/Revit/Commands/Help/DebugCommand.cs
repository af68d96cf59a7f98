/*
 * Asks the user to pick one element, then walks the connected tree from it through the traversal
 * service inside a single committed transaction, writing "Root" into the root node's Mark
 * parameter. Execute fills every document, application and service field first, and the helper
 * methods read those fields, so they only work after Execute has run. The helpers inspect a run in
 * other ways: labelling each node's Mark with its type, order, flags and connector angles; placing
 * markers at flow end points or connector transforms; totalling selected lengths; joining two open
 * ends with an elbow; and comparing two elements' clearance solids for a common corner point. Each
 * helper that writes to the model opens its own committed transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.HVAC;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Services;
using ValmeLia.UIApp.Utils;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Options;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using static ValmeLia.UIApp.Extensions.UIDocumentExtensions;
using ISelectionService = ValmeLia.UIApp.Abstractions.ISelectionService;

namespace ValmeLia.UIApp.Revit.Commands.Help
{

    [Transaction(TransactionMode.Manual)]
    public class DebugCommand : RevitAppCommand<App>
    {


        /// <summary>
        /// Execute sets these three from the active UI document; each helper reads them, so they
        /// are null until Execute has run.
        /// </summary>
        private Document _doc;
        private UIDocument _uiDoc;
        private UIApplication _app;
        /// <summary>
        /// Execute resolves these services from the container. The traversal tree drives every tree
        /// walk, and the message service shows the results of GetLength and SolidsSharesFace.
        /// </summary>
        private Abstractions.IMessageService _msgService;
        private ISelectionService _selectionService;
        private ITraversalTree _traversalTree;
        private IConversionService _conversionService;
        private IValidationService _validationService;
        private IUserService _userService;

        /// <summary>
        /// Returns Failed as soon as the pick yields no reference or the reference resolves to no
        /// element, before any transaction is opened; otherwise it commits one transaction and
        /// returns Succeeded.
        /// </summary>
        public override Result Execute(IContainerResolver container,
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {

            _uiDoc = commandData.Application.ActiveUIDocument;
            _doc = _uiDoc.Document;
            _app = _uiDoc.Application;
            _selectionService = container.Resolve<ISelectionService>();
            _traversalTree = container.Resolve<ITraversalTree>();
            _conversionService = container.Resolve<IConversionService>();
            _msgService = container.Resolve<Abstractions.IMessageService>();
            _validationService = container.Resolve<IValidationService>();
            _userService = container.Resolve<IUserService>();

            // A pick that yields no reference ends the command with Failed rather than Cancelled.
            Reference reference = _selectionService.PickReference(_uiDoc);
            if (reference == null) return Result.Failed;
            Element selectedElement = _doc.GetElement(reference);
            if (selectedElement == null) return Result.Failed;

            // The Mark write needs an open transaction, so it happens inside the Commit callback.
            TransactionManager
                .Modify(_doc)
                .Commit((doc, transaction) =>
                {
                    // The ordered run option and TreeStart.Closest decide where the walk begins
                    // and in what order nodes reach the callback.
                    _traversalTree.Modify(selectedElement,
                        (node) =>
                        {
                            // Only the node flagged as root is changed; every other node passes
                            // through the callback untouched.
                            if (node.IsRoot)
                                node.Element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)
                                .Set("Root");

                        },
                       ModifyOptionsFactory.CreateModifyRunOrderedOption(), TreeStart.Closest
                        );

                    return;
                });
            return Result.Succeeded;

        }


        /// <summary>
        /// Returns at once when nothing is selected. With exactly one element it walks that
        /// element's tree and writes each node type to the console instead of measuring; with two
        /// or more elements it adds up their lengths.
        /// </summary>
        private void GetLength()
        {


            List<Element> selectedElements = _uiDoc.GetSelectedElements();
            if (!selectedElements.Any()) return;

            if (selectedElements.Count == 1)
            {
                TransactionManager
                .Modify(_doc)
                .Commit((doc, transaction) =>
                {
                    _traversalTree.Modify(selectedElements.First(),
                        (node) =>
                        {
                            Console.WriteLine(node.Type);
                        },
                        ModifyOptionsFactory.CreateModifyRunUnorderedOption()
                        );

                    return;
                });
                return;
            }
            // The sum stays in internal units and ToMillimeters converts it only for display; for
            // example, two runs of 3.28084 ft each are shown as about 2000.
            double totalLength = 0;

            foreach (var element in selectedElements)
            {
                // An element whose GetLength throws adds nothing to the sum, so the total can
                // cover fewer elements than were selected.
                try
                {
                    double length = element.GetLength();
                    totalLength += length;
                }
                catch (Exception)
                {

                }
            }
            _msgService.Show($"Total length: {totalLength.ToMillimeters()}");
        }


        private void SelectAndRecreateElbow()
        {
            SelectionConfiguration selection = new SelectionConfiguration();
            // The user picks through the filter of the selection configuration, with an empty list
            // as the preselection.
            var pickedReferences = _uiDoc.Selection.PickObjects(ObjectType.Element, selection.Filter, "Just select", new List<Reference>());
            List<Connector> connectors = new List<Connector>();

            foreach (var pickedReference in pickedReferences)
            {
                // Keeps the connector that GetUnconnectedConnector returns for the element's end
                // connectors; an element that yields none is skipped.
                Connector connector = _doc.GetElement(pickedReference).CollectConnectors(ConnectorType.End).GetUnconnectedConnector();
                if (connector == null) continue;
                connectors.Add(connector);
            }


            // Only the first two collected open ends are used; any further picks are ignored.
            Connector con1 = connectors[0];
            Connector con2 = connectors[1];

            TransactionManager
             .Modify(_doc)
             .Commit((doc, transaction) =>
             {

                 // The elbow is created between the two open ends inside the committed
                 // transaction.
                 _doc.Create.NewElbowFitting(con1, con2);
                 return;
             });

            return;

        }


        /// <summary>
        /// Turns each edge of the first solid into a curve and intersects it with each face of the
        /// second solid. The first Overlap result shows a message and returns true. For two boxes
        /// this means at most 12 edges × 6 faces = 72 checks; when none overlaps, the method
        /// returns false.
        /// </summary>
        private bool SolidsSharesFace(Solid firstElementClearanceArea,
            Solid secondElementClearanceArea)
        {
            EdgeArray edgeArray = firstElementClearanceArea.Edges;

            foreach (Face face in secondElementClearanceArea.Faces)
            {

                foreach (Edge edge in edgeArray)
                {

                    Curve curve = edge.AsCurve();
                    var result = face.Intersect(curve);
                    if (result == SetComparisonResult.Overlap)
                    {

                        _msgService.Show("Solids share face");
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Rebuilds a bounding box as a solid. The bottom rectangle is drawn at Min.Z in the box's
        /// local coordinates and extruded up by the Z extent, and bbox.Transform then places the
        /// result in model space.
        /// </summary>
        public static Solid SolidBoundingBox(BoundingBoxXYZ bbox)
        {
            // In local co-ordinates generate the pts

            XYZ Pt0 = new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Min.Z);
            XYZ Pt1 = new XYZ(bbox.Max.X, bbox.Min.Y, bbox.Min.Z);
            XYZ Pt2 = new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Min.Z);
            XYZ Pt3 = new XYZ(bbox.Min.X, bbox.Max.Y, bbox.Min.Z);


            // Create the four curves

            Line Ln0 = Line.CreateBound(Pt0, Pt1);
            Line Ln1 = Line.CreateBound(Pt1, Pt2);
            Line Ln2 = Line.CreateBound(Pt2, Pt3);
            Line Ln3 = Line.CreateBound(Pt3, Pt0);


            // The lines run Pt0→Pt1→Pt2→Pt3→Pt0, so each end meets the next start;
            // CurveLoop.Create needs this to form a closed loop.
            List<Curve> curves = new List<Curve>();
            curves.Add(Ln0);
            curves.Add(Ln1);
            curves.Add(Ln2);
            curves.Add(Ln3);

            // Create a bounded plane for the bottom

            double height = bbox.Max.Z - bbox.Min.Z;

            CurveLoop baseLoop = CurveLoop.Create(curves);

            // Now create a solid extrusion using this plane
            return SolidUtils.CreateTransformed(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { baseLoop }, XYZ.BasisZ, height), bbox.Transform);

        }

        /// <summary>
        /// The solid's own bounding box is used, so the result is that transformed box and not the
        /// solid's exact shape.
        /// </summary>
        public static Solid SolidBoundingBox(Solid inputSolid)
        {
            BoundingBoxXYZ bbox = inputSolid.GetBoundingBox();

            return SolidBoundingBox(bbox);

        }
        /// <summary>
        /// Looks only at the first geometry object. If that object is not a GeometryInstance the
        /// sequence is empty; otherwise the method yields the solids of its instance geometry,
        /// which are in model coordinates. Because the method is an iterator, the geometry is only
        /// read when the caller enumerates the result.
        /// </summary>
        public IEnumerable<Solid> GeometryGetSolids(GeometryElement geometry)
        {
            if (!(geometry.FirstOrDefault() is GeometryInstance instance))
                yield break;

            var results = instance.GetInstanceGeometry();

            foreach (var resultItem in results)
            {
                if (resultItem is Solid solid)
                    yield return solid;
            }
        }


        /// <summary>
        /// Returns the first visible solid whose graphics style name matches "Braroren_Clearance
        /// Area" exactly, case included, or null when none does.
        /// </summary>
        public Solid GetBrarorenClearanceArea(IEnumerable<Solid> solids)
        {

            foreach (var solid in solids)
            {
                // Hidden solids and solids without a valid, resolvable graphics style are skipped
                // before the style name is compared.
                if (solid.Visibility != Visibility.Visible) continue;
                ElementId graphicsStyleId = solid.GraphicsStyleId;
                if (graphicsStyleId == null || graphicsStyleId == ElementId.InvalidElementId) continue;
                if (!(_doc.GetElement(graphicsStyleId) is GraphicsStyle style)) continue;
                if (style.Name == "Braroren_Clearance Area") return solid;

            }
            return null;
        }

        /// <summary>
        /// Decides by corner points rather than faces. It finds each element's clearance solid,
        /// gathers the distinct edge end points of both solids, and treats the first point of the
        /// first set that lies within 1 mm of any point of the second set as shared.
        /// </summary>
        public bool SharesFace(Element firstElement, Element secondElement)
        {
            var firstElementGeometry = firstElement.get_Geometry(new Options());
            var secondElementGeometry = secondElement.get_Geometry(new Options());

            var firstElementSolids = GeometryGetSolids(firstElementGeometry);
            var secondElementSolids = GeometryGetSolids(secondElementGeometry);

            var firstElementClearanceArea = GetBrarorenClearanceArea(firstElementSolids);
            var secondElementClearanceArea = GetBrarorenClearanceArea(secondElementSolids);


            // If either element lacks a matching clearance solid, the method returns false without
            // opening a transaction.
            if (firstElementClearanceArea == null || secondElementClearanceArea == null) return false;
            var firstElementEdges = firstElementClearanceArea.Edges;
            List<XYZ> firstElementUniquePoints = GetSolidUniquePoints(firstElementEdges);

            var secondElementEdges = secondElementClearanceArea.Edges;
            List<XYZ> secondElementUniquePoints = GetSolidUniquePoints(secondElementEdges);

            // The 1 mm tolerance is converted to internal units; for example, points 0.5 mm apart
            // match and points 2 mm apart do not.
            XYZ sharedEdgePoint = firstElementUniquePoints.FirstOrDefault(p => secondElementUniquePoints.Any(q => q.IsAlmostEqualTo(p, 1.0.FromMillimeters())));
            if (sharedEdgePoint == null)
            {
                return false;
            }
            // A match is marked in the model through its own committed transaction, so calling
            // this method changes the document as a side effect.
            TransactionManager
            .Modify(_doc)
            .Commit((doc, transaction) =>
            {
                sharedEdgePoint.Visualize(doc);

            });
            return true;
        }

        /// <summary>
        /// Takes both end points of every edge and adds each point only if no point already in the
        /// list is equal to it by XYZEqualityComparer. The lookup is linear, so the cost grows with
        /// the square of the point count.
        /// </summary>
        private List<XYZ> GetSolidUniquePoints(EdgeArray edges)
        {
            List<XYZ> uniquePoints = new List<XYZ>();
            foreach (Edge edge in edges)
            {
                Curve curve = edge.AsCurve();
                XYZ start = curve.GetEndPoint(0);
                XYZ end = curve.GetEndPoint(1);

                if (!uniquePoints.Contains(start, new XYZEqualityComparer()))
                {
                    uniquePoints.Add(start);
                }
                if (!uniquePoints.Contains(end, new XYZEqualityComparer()))
                {
                    uniquePoints.Add(end);
                }
            }
            return uniquePoints;
        }


        /// <summary>
        /// Walks the tree in run order with TreeStart.Undefined and writes a multi-line label into
        /// each node's Mark: the node type, a counter, and Root, End and flow lines only where they
        /// apply.
        /// </summary>
        public void DebugRun(Element selectedElement)
        {
            // The lambda captures this counter; the pre-increment makes the first visited node's
            // ID 1.
            int i = 0;

            TransactionManager.Modify(_doc).Commit((doc, transaction) =>
            {
                _traversalTree.Modify(selectedElement, (node) =>
                {

                    // For example, a root straight with no FollowsFlow value gets "Straight", "ID:
                    // 1" and "Is Root" on three lines.
                    string nodeInfo = $"{node.Type}\nID: {++i}{(node.IsRoot ? "\nIs Root" : "")}{(node.IsEnd ? "\nIs End" : "")}{(node.FollowsFlow.HasValue ? $"\nFollows Flow: {node.FollowsFlow}" : "")}";
                    node.Element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)
                    .Set(nodeInfo);
                    // Where a node carries flow, a marker is placed at the flow's end point within
                    // the same transaction.
                    if (node.Flow != null)
                    {
                        node.Flow.EndPoint.Visualize(doc);

                    }

                },
                ModifyOptionsFactory.CreateModifyRunOrderedOption(), TreeStart.Undefined);
            });

        }

        /// <summary>
        /// Only straight node types produce a point; all other types give null. An open connector's
        /// origin comes first; failing that, the method returns the origin of this straight's
        /// connector that is joined to a neighbouring node which is not a straight or a union.
        /// </summary>
        public XYZ GetStartStraightStartPoint(TreeNode startNode)
        {
            switch (startNode.Type)
            {
                case TreeNodeType.Straight:
                case TreeNodeType.UnconvertedStraight:

                    // When there are several open ends, the first one is used.
                    if (startNode.OpenConnectors.Any()) return startNode.OpenConnectors.FirstOrDefault().Origin;

                    List<TreeNode> otherNodes = startNode.ChildNodes.ToList();
                    // The parent is appended last, so the child nodes are checked before it.
                    if (startNode.Parent != null) otherNodes.Add(startNode.Parent);
                    foreach (TreeNode neighbor in otherNodes)
                    {
                        switch (neighbor.Type)
                        {
                            // Neighbours that are themselves straights or unions are passed over,
                            // so the point comes from a joint with some other kind of element.
                            case TreeNodeType.UnconvertedStraight:
                            case TreeNodeType.Straight:
                            case TreeNodeType.Union:
                                continue;
                        }
                        foreach (Connector connector in neighbor.Element.CollectConnectors(ConnectorType.End))
                        {
                            Connector connected = connector.GetConnectedConnector();
                            // Ownership is compared by integer id, so only connectors joined to
                            // this straight's element count.
                            if (connected == null || connected.Owner.Id.IntegerValue != startNode.Element.Id.IntegerValue) continue;
                            return connected.Origin;

                        }

                    }
                    // Null when there is no open end and no qualifying neighbour is joined to this
                    // straight.
                    return null;
                default:

                    return null;


            }

        }


        /// <summary>
        /// Chooses the start connector's coordinate system by category, index 0 for cable trays and
        /// index 1 for everything else, then draws it with Visualize, passing 3, inside a committed
        /// transaction.
        /// </summary>
        private void VisualizeStartTransform(Element selectedElement)
        {
            TransactionManager
            .Modify(_doc)
            .Commit((doc, transaction) =>
            {
                var connectors = selectedElement.CollectConnectors(ConnectorType.End);
                Transform start;
                if (selectedElement.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
                {
                    start = connectors.GetConnector(0).CoordinateSystem;
                    Transform end = connectors.GetConnector(1).CoordinateSystem;


                }
                else
                {
                    start = connectors.GetConnector(1).CoordinateSystem;
                    Transform end = connectors.GetConnector(2).CoordinateSystem;
                }
                start.Visualize(doc, 3);


            });
        }


        /// <summary>
        /// Runs an unordered walk in a transaction whose name is set through the settings callback.
        /// Each node's Mark is labelled with its type and element id, and nodes with exactly two
        /// connectors also get the relation, dot product and angle between their connector Z axes.
        /// </summary>
        private void TraverseDebug(Element selectedElement)
        {
            int i = 0;

            TransactionManager.Modify(_doc, (settings) =>
            {
                return settings.Transaction.SetName("ValmeLia - Split Run");
            }).Commit((doc, transaction) =>
            {
                _traversalTree.Modify(selectedElement, (node) =>
                {


                    string uniqTreeInfo = $"{node.Type} | {node.Element.Id}";

                    // Angle data, as well as the ROOT and END flags, is only written for nodes
                    // with exactly two connectors.
                    if (node.Connectors.Count == 2)
                    {
                        Connector c1 = node.Connectors[0];
                        Connector c2 = node.Connectors[1];

                        // Connectors that are no longer valid objects are reported instead of
                        // read, since reading an invalid API object throws.
                        if (!c1.IsValidObject || !c2.IsValidObject)
                        {
                            uniqTreeInfo += $"\nInvalid connectors: {node.Element.Id}";
                        }
                        else
                        {
                            VectorRelation zAxisRelation = node.Connectors[0].CoordinateSystem.BasisZ.RelationToVector(node.Connectors[1].CoordinateSystem.BasisZ);
                            uniqTreeInfo += $"\nRelation: {zAxisRelation}";

                            // For unit axes the dot product is the cosine of the angle between
                            // them: 1 when they point the same way, -1 when opposite, and 0 when
                            // perpendicular. Two outward-facing ends of a straight give -1, which
                            // is 180 degrees.
                            double dotProduct = node.Connectors[0].CoordinateSystem.BasisZ.DotProduct(node.Connectors[1].CoordinateSystem.BasisZ);
                            uniqTreeInfo += $"\nDotProduct: {dotProduct}";
                            if (node.Type == TreeNodeType.UnconvertedStraight)
                            {
                                var orientation = node.Element.GetStraightOrientation();

                                uniqTreeInfo += $"\n Orientation: {orientation}";
                            }
                            double angleInRadians = node.Connectors[0].CoordinateSystem.BasisZ.AngleTo(node.Connectors[1].CoordinateSystem.BasisZ); //in radians
                            uniqTreeInfo += $"\nAngle: {angleInRadians.ToDegrees()}";
                        }
                        if (node.IsRoot) uniqTreeInfo += "\nROOT";
                        if (node.IsEnd) uniqTreeInfo += "\nEND";

                    }

                    // The post-increment makes the first node's Order Id 0, whereas DebugRun
                    // numbers from 1.
                    uniqTreeInfo += $"\nOrder Id: {i++}";
                    node.Element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)
                    .Set(uniqTreeInfo);

                }, ModifyOptionsFactory.CreateModifyRunUnorderedOption());

            });
        }


        /// <summary>
        /// Appends each end connector's id and the X, Y and Z basis of both its coordinate system
        /// and that system's inverse. The CONNECTORS heading is added only when at least one end
        /// connector exists. The text is added to the ref argument and also returned.
        /// </summary>
        private static string AppendConnectorCoords(TreeNode node, ref string comment)
        {
            ConnectorSet endConnectors = node.Element.CollectConnectors(ConnectorType.End);
            if (endConnectors.Size > 0)
            {
                comment += "\nCONNECTORS:";
                foreach (Connector c in endConnectors)
                {
                    XYZ b1 = c.CoordinateSystem.BasisX;
                    XYZ b2 = c.CoordinateSystem.BasisY;
                    XYZ b3 = c.CoordinateSystem.BasisZ;
                    string c1 = $"\nId: {c.Id}| X: {b1}; Y: {b2}; Z: {b3}";

                    // When the basis is orthonormal, the inverse's basis vectors are the rows of
                    // the original basis, so these lines show the same axes transposed.
                    XYZ bi1 = c.CoordinateSystem.Inverse.BasisX;
                    XYZ bi2 = c.CoordinateSystem.Inverse.BasisY;
                    XYZ bi3 = c.CoordinateSystem.Inverse.BasisZ;

                    string ci1 = $"\nInversed | X: {bi1}; Y: {bi2}; Z: {bi3}";
                    comment += c1;
                    comment += ci1;

                }
            }

            return comment;
        }

    }

}
