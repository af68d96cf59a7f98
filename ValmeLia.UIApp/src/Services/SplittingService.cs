/*
 * Merges and re-splits runs of Revit cable trays. Split first walks the connected tree to find
 * unions that join trays, and to find where the tree ends. If there are any, Unsplit replaces each
 * run of consecutive straight pieces with one new cable tray, deleting the old pieces and their
 * unions. The merged tray nearest the tree end then becomes the new starting element. A second
 * walk with flow calculation reverses trays that run against the flow and cuts each tray into
 * pieces joined by union fittings. SplitCableTrayByPoints cuts a single tray at given points; all
 * cuts go through BreakCableTray and CreateUnion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.Core.Services;

using Nice3point.Revit.Toolkit.Utils;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Services
{
    public partial class SplittingService : ISplittingService
    {
        /// <summary>
        /// Length limits in millimetres, read from AppConfig once per instance. Tray lengths are
        /// converted with ToMillimeters before they are compared with these values.
        /// </summary>
        private readonly int _minLength = AppConfig.MinStraightLength;
        private readonly int _maxLength = AppConfig.MaxStraightLength;
        /// <summary>
        /// Half of this value is added to the cut length and to the minimum final-piece length in
        /// SplitSingleCableTray and PlaceFinalPiece.
        /// </summary>
        private readonly double _unionSize;
        private readonly ITraversalTree _traversalTree;
        private readonly ICableManagementSystemFactory _cmFactory;

        #region PRIVATE FIELDS

        /// <summary>
        /// Pieces produced while cutting one tray, in cut order. SplitSingleCableTray clears it and
        /// seeds it with the source tray. SplitCableTrayRecursively and the final-piece step append
        /// to it, so afterwards the first and last entries are the outer pieces that get
        /// reconnected.
        /// </summary>
        private System.Collections.Generic.List<Element> _splittedCableTrays = new System.Collections.Generic.List<Element>();
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The traversal tree drives every walk over connected elements, and the factory supplies
        /// the tray type and dimensions that Unsplit copies onto merged trays.
        /// </summary>
        public SplittingService(ITraversalTree traversalTree, ICableManagementSystemFactory cmFactory)
        {
            _traversalTree = traversalTree;
            _cmFactory = cmFactory;
        }

        #endregion

        /// <summary>
        /// Divides the cableTray based on the configuration of <see cref="IModifyOptions"/>
        /// </summary>
        /// <param name="element"> Source cableTray </param>
        /// <param name="options"> Options to use for dividing </param>
        /// <param name="flowReferencePoint"> Point based on which the flow direction for straights is determined </param>
        public void Split(Element element, IModifyOptions options, XYZ? flowReferencePoint = null)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            // The tree end location is captured before Unsplit runs, because Unsplit can delete
            // the element that ends the tree, which would leave that node invalid.
            var unions = new System.Collections.Generic.List<TreeNode>();
            var preSplittingTreeEnd = CollectUnions(element, options, unions);
            var treeEndLocation = GetTreeEndLocation(preSplittingTreeEnd);

            // Merging runs only when at least one union joins non-straight neighbours. Otherwise
            // the existing trays are split as they stand.
            if (unions.Any())
            {
                var unsplitReport = Unsplit(element, options);
                if (unsplitReport.UnsplittedTrays.Any())
                {
                    // After merging, the original element may have been deleted, so the walk
                    // restarts from the merged tray nearest the old tree end. If no tray
                    // qualifies, the original element is kept.
                    var closestElement = unsplitReport.UnsplittedTrays.GetClosest(treeEndLocation);
                    if (closestElement != null)
                        element = closestElement;
                }
            }

            // Second walk with flow calculation. For Section scope the caller's reference point
            // sets the flow direction, otherwise the tree end location does. Each cable tray is
            // reversed against the flow if needed before it is cut, because SplitCableTray
            // measures every cut from end point 0.
            _traversalTree.Modify(
                            element,
                            action: node =>
                            {
                                if (node.Element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
                                {
                                    SyncCableTrayLocation(node);
                                    SplitSingleCableTray(node.Element);
                                }

                            },
                            options,
                            TreeStart.Closest,
                            calculateFlow: true,
                            flowReferencePoint: (options.Scope == Scope.Section) ? flowReferencePoint : treeEndLocation);
        }

        /// <summary>
        /// Returns null for a missing or invalid end node. For a straight end, the origin of its
        /// first open connector marks the actual end, rather than the element's own location.
        /// </summary>
        private static XYZ? GetTreeEndLocation(TreeNode treeEnd)
        {
            if (treeEnd == null || !treeEnd.Element.IsValid())
                return null;

            if (treeEnd.Type == TreeNodeType.UnconvertedStraight || treeEnd.Type == TreeNodeType.Straight)
                if (treeEnd.OpenConnectors.Any())
                    return treeEnd.OpenConnectors.First().Origin;

            return treeEnd.Element.GetLocation();
        }

        /// <summary>
        /// Collects unions in order based on the configuration of <see cref="IModifyOptions"/>
        /// </summary>
        /// <param name="element"> Source cableTray </param>
        /// <param name="options"> Options to use for dividing </param>
        /// <param name="unions">The collection to fill</param>
        /// <returns>The end of the tree</returns>
        private TreeNode? CollectUnions(Element element, IModifyOptions options, System.Collections.Generic.List<TreeNode> unions)
        {
            // The ModifyInOrder flag is set on the caller's options object, so it also stays set
            // for the later walks that reuse the same options.
            options.ModifyInOrder = true;
            return _traversalTree.Modify(
                                  element,
                                  action: node =>
                                  {
                                      // Same test as CanUnionBeDeleted: a union counts only when
                                      // neither its parent nor any child is a converted Straight.
                                      // Unions between unconverted pieces or fittings are
                                      // collected.
                                      if (node.Type == TreeNodeType.Union &&
                                          node.Parent?.Type != TreeNodeType.Straight &&
                                          !node.ChildNodes.Any(n => n.Type == TreeNodeType.Straight))
                                      {
                                          unions.Add(node);
                                      }
                                  },
                                  options,
                                  TreeStart.Closest);
        }

        private void SyncCableTrayLocation(TreeNode node)
        {
            // Nothing changes when no flow was calculated for the node or its direction relative
            // to the flow is unknown.
            if (node.Flow == null || !node.FollowsFlow.HasValue)
                return;

            if (!node.FollowsFlow.Value)
            {
                // Inside a sub-transaction, the tray is detached, its line is rebuilt with the two
                // end points swapped, and each saved connector is reattached. Without the detach
                // step, the curve change would act on a connected element. Without the reattach
                // step, the reversed tray would be left unconnected.
                TransactionManager.Modify(node.Element.Document, settings => settings.SubTransaction)
                            .Commit(
                             (_, subtransaction) =>
                             {
                                 node.Element.Disconnect(out var start, out var end);

                                 var loc = (LocationCurve)node.Element.Location;
                                 loc.Curve = Line.CreateBound(loc.Curve.GetEndPoint(1), loc.Curve.GetEndPoint(0));
                                 if (start != null)
                                 {
                                     node.Element.TryReconnecting(start);
                                 }
                                 if (end != null)
                                 {
                                     node.Element.TryReconnecting(end);
                                 }
                             });
            }
        }

        /// <summary>
        /// Merges each run of unconverted straight pieces into one new cable tray. The walk groups
        /// pieces and their deletable unions into sections, and the model is only changed after the
        /// walk, when sections are turned into trays. The report lists every resulting or untouched
        /// tray and the points where inner unions stood.
        /// </summary>
        public UnsplitReport Unsplit(Element element, IModifyOptions options)
        {
            var unsplitReport = new UnsplitReport();
            var doc = element.Document;
            ICollection<SectionWrapper> sections = new System.Collections.Generic.List<SectionWrapper>();
            // CreateSectionLocation takes the first and last queued straights as the ends of a
            // run, so nodes must arrive in traversal order.
            options.ModifyInOrder = true;

            var configuration = new SelectionDataConfiguration { GetLevelZOffset = false };
            var report = _cmFactory.GetElementData(element, configuration);
            // Type, width and height come from the starting element and are applied to every
            // merged tray. The dimensions are read in millimetres and converted to internal units.
            var trayHeight = report.Definition.Height.FromMillimeters();
            var trayWidth = report.Definition.Width.FromMillimeters();
            var cableTypeId = report.CableTrayType!.Id;

            // Current section being filled. FinishSection returns either a fresh section or, when
            // no straights were queued, the same one, so pending unions carry over into the next
            // run.
            var curSection = new SectionWrapper();
            _traversalTree.Modify(
                           element,
                           action: node =>
                           {
                               // A non-root unconverted straight at the tree end closes its
                               // section immediately after being queued, so it is the section's
                               // last piece.
                               if (node.Type == TreeNodeType.UnconvertedStraight && node.IsEnd && !node.IsRoot)
                               {
                                   curSection.Straights.Enqueue(node);
                                   curSection = FinishSection(node, doc, ref sections, curSection, ref unsplitReport);
                               }
                               else if (node.Type == TreeNodeType.UnconvertedStraight)
                               {
                                   curSection.Straights.Enqueue(node);
                               }
                               else if (node.Type == TreeNodeType.Union)
                               {
                                   // A union at the tree end closes the current run and is then
                                   // queued into the following section. A deletable inner union
                                   // joins the current section. Any other union is skipped and
                                   // does not break the run.
                                   if (node.IsEnd)
                                   {
                                       curSection = FinishSection(node, doc, ref sections, curSection, ref unsplitReport);
                                       curSection.Unions.Enqueue(node);
                                   }
                                   else if (CanUnionBeDeleted(node))
                                   {
                                       curSection.Unions.Enqueue(node);
                                   }
                               }
                               else
                               {
                                   // Any other element type, such as a fitting, ends the run. The
                                   // exception is Section scope, where a node hanging off the root
                                   // unconverted straight is ignored and the run stays open.
                                   if (node.Parent != null && options.Scope == Scope.Section && node.Parent.Type == TreeNodeType.UnconvertedStraight && node.Parent.IsRoot)
                                       return;

                                   curSection = FinishSection(node, doc, ref sections, curSection, ref unsplitReport);
                               }
                           },
                           options,
                           TreeStart.Closest);

            // Flushes the last section, which the walk leaves open when the tree does not end in a
            // straight or a union.
            if (curSection.Straights.Any() || curSection.Unions.Any())
            {
                curSection = FinishSection(node: null, doc, ref sections, curSection, ref unsplitReport);
            }

            foreach (var section in sections)
            {
                // Sections whose end points could not be resolved by CreateSectionLocation are
                // left untouched: their pieces and unions are not deleted.
                if (section.EndPoint == null || section.StartPoint == null || section.Level == null)
                {
                    continue;
                }

                if (section.Unions.Any())
                {
                    // Unions and old pieces are deleted before the new tray is created, and
                    // connector origins were saved earlier, so the new tray takes over their span.
                    DeleteUnions(section, doc, ref unsplitReport);
                }
                if (section.Straights.Any())
                    DeleteStraights(section, doc);

                var newCableTray = CreateCableTrayFromSection(doc, cableTypeId, trayWidth, trayHeight, section);

                // Only connectors marked external, meaning they belong to neighbours outside the
                // run, are reattached to the merged tray.
                if (section.ConnectorsToReconnect.Any())
                {
                    foreach (var connector in section.ConnectorsToReconnect)
                    {
                        newCableTray.TryReconnecting(connector);
                    }
                }
                unsplitReport.UnsplittedTrays.Add(newCableTray);
            }

            // When nothing was merged, the source tray itself is reported, so callers such as
            // Split always get a candidate if the element is a cable tray.
            if (!unsplitReport.UnsplittedTrays.Any() && element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
            {
                unsplitReport.UnsplittedTrays.Add(element);
            }
            return unsplitReport;
        }

        /// <summary>
        /// Checks if this union can be deleted directly
        /// Used for <see cref="FittingType.Final"/> unions
        /// Unions connecting exactly 2 trays (tray-(union) type union) cannot be deleted,
        /// otherwise was need to delete a straight tray
        /// But in case when both child are unions (tray-(union)-(union) type union)
        /// both unions can be deleted without deleting the straight tray
        /// In this case, the order doesn't matter, because both union are equaly close to the tray's end
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool CanUnionBeDeleted(TreeNode node)
        {
            // Mirrors the filter in CollectUnions. Only a neighbour of type Straight blocks
            // deletion; an UnconvertedStraight neighbour does not.
            if (node == null)
                return false;

            if (node.Element == null)
                return false;

            if (node.Parent?.Type == TreeNodeType.Straight)
                return false;

            if (node.ChildNodes.Any(n => n.Type == TreeNodeType.Straight))
                return false;

            return true;
        }

        private Element CreateCableTrayFromSection(Document doc, ElementId trayTypeId, double trayWidth, double trayHeight, SectionWrapper section)
        {
            // Start point, end point and level are assumed set, since Unsplit skips sections where
            // any of them is null.
            var newCableTray = CableTray.Create(doc, trayTypeId, section.StartPoint!, section.EndPoint!, section.Level!.Id);

            if (section.Orientation == Orientation.Vertical && section.Transform != null)
            {
                // For vertical runs, the new tray is rotated to match the X axis of the first
                // piece's connector frame at the section start.
                newCableTray.UpdateVerticalTrayRotation(section.Transform.BasisX);
            }

            // Width and height are written only if the parameter exists on the new element.
            newCableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM)?.Set(trayWidth);
            newCableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)?.Set(trayHeight);

            return newCableTray;
        }

        /// <summary>
        /// Delete all tray pieces that are not Final
        /// </summary>
        /// <param name="section"></param>
        /// <param name="doc"></param>
        private void DeleteStraights(SectionWrapper section, Document doc)
        {
            if (section.Straights.Any())
            {
                // Dequeuing empties the queue as it goes. Elements that are no longer valid, for
                // example already removed by an earlier deletion, are skipped, and Revit argument
                // errors on delete are ignored.
                while (section.Straights.Any())
                {
                    var straightEl = section.Straights.Dequeue();
                    if (!straightEl.Element.IsValid())
                    {
                        continue;
                    }

                    var id = straightEl.Element.Id;
                    if (id != ElementId.InvalidElementId)
                    {
                        try
                        {
                            doc.Delete(id);
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves where the merged tray should start and end, using the first and last queued
        /// pieces. If either end cannot be resolved, the section comes back unchanged with no
        /// points, and Unsplit later skips it.
        /// </summary>
        private SectionWrapper CreateSectionLocation(SectionWrapper section)
        {
            var firstStraight = section.Straights.First();
            var lastStraight = section.Straights.Last();

            var firstCableTrayStart = GetNewCableTrayStartEnd(firstStraight);
            var lastCableTrayEnd = GetNewCableTrayStartEnd(lastStraight);

            if (firstCableTrayStart == null || lastCableTrayEnd == null)
            {
                return section;
            }

            // A start or end taken from a neighbouring element is remembered, so the new tray can
            // be reconnected to it after the old pieces are gone.
            if (firstCableTrayStart.IsExternal)
            {
                section.ConnectorsToReconnect.Add(firstCableTrayStart.Connector);
            }

            if (lastCableTrayEnd.IsExternal)
            {
                section.ConnectorsToReconnect.Add(lastCableTrayEnd.Connector);
            }

            // Connector origins are read now, while the old pieces still exist, because they are
            // deleted before the new tray is created.
            section.StartPoint = firstCableTrayStart.Connector.Origin;
            section.EndPoint = lastCableTrayEnd.Connector.Origin;
            section.Level = firstStraight.Element.Cast<CableTray>().ReferenceLevel;
            section.Orientation = firstStraight.Element.GetStraightOrientation();

            if (section.Orientation == Orientation.Vertical)
            {
                // Vertical trays need the first piece's connector frame at the section start, so
                // the merged tray keeps the same rotation.
                section.Transform = GetSectionTransform(firstStraight, section.StartPoint);
            }

            return section;
        }

        private Transform GetSectionTransform(TreeNode startNode, XYZ startPoint)
        {
            var startConnector = startNode.Element.CollectConnectors().GetClosest(startPoint);
            return startConnector.CoordinateSystem;
        }

        /// <summary>
        /// An open connector on the piece is itself the run end and needs no reconnection. If none
        /// is open, the run end is the connection to a neighbour that will survive: the parent is
        /// tried first, then each child in order. Returns null when no neighbour qualifies.
        /// </summary>
        private CableTraySectionStart? GetNewCableTrayStartEnd(TreeNode node)
        {
            foreach (Connector connector in node.Connectors)
            {
                if (!connector.IsConnected)
                {
                    return new CableTraySectionStart { Connector = connector, IsExternal = false };
                }
            }

            var connectorSet = new ConnectorSet();
            // A ConnectorSet is needed to look up which of this piece's connectors is connected to
            // the chosen neighbour.
            node.Connectors.ForEach(c => connectorSet.Insert(c));

            if (CanObtainStartFromNode(node.Parent))
                return GetStartFromConnectedNode(node.Parent, connectorSet);

            foreach (var childNode in node.ChildNodes)
            {
                if (CanObtainStartFromNode(childNode))
                {
                    return GetStartFromConnectedNode(childNode, connectorSet);
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if we can get start of the cable tray 
        /// from this node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool CanObtainStartFromNode(TreeNode? node)
        {
            if (node == null)
                return false;

            if (!node.Element.IsValid())
                return false;

            // A node at the tree end always anchors, whatever its type.
            if (node.IsEnd)
                return true;

            // Straights and deletable unions inside the run are about to be deleted, so they cannot
            // anchor the new tray unless they end the tree.
            if (node.Type is TreeNodeType.Straight or TreeNodeType.UnconvertedStraight || (node.Type == TreeNodeType.Union && CanUnionBeDeleted(node)))
                return false;

            // Fittings and unions that must be kept survive the merge, so their connection point
            // can anchor the new tray.
            return true;
        }

        private CableTraySectionStart? GetStartFromConnectedNode(TreeNode? node, ConnectorSet connectors)
        {
            if (node == null)
                return null;

            // Lookup is made with disconnect set. The returned connector is stored as external, so
            // Unsplit tries it on the new tray after the old pieces are deleted.
            var connector = TreeNode.GetConnectorConnectedToNode(node, connectors, disconnect: true);
            if (connector == null)
                return null;

            return new CableTraySectionStart { Connector = connector, IsExternal = true };
        }

        /// <summary>
        /// Finishes a section of cable trays. Deletes unnecessary unions, creates location for a new cable tray
        /// </summary>
        /// <param name="node"></param>
        /// <param name="doc"></param>
        /// <param name="sections"></param>
        /// <param name="section"></param>
        private SectionWrapper FinishSection(TreeNode? node, Document doc, ref ICollection<SectionWrapper> sections, SectionWrapper section, ref UnsplitReport report)
        {
            // A section with a single piece is not rebuilt: its unions are deleted, and the piece
            // is reported as it is. A section with several pieces gets its location resolved and
            // is queued for rebuilding. With no pieces at all, the section is returned as it was,
            // so queued unions are kept for the next run.
            if (section.Straights.Count == 1)
            {
                DeleteUnions(section, doc, ref report);
                report.UnsplittedTrays.Add(section.Straights.First().Element);
                section = new SectionWrapper();
            }
            else if (section.Straights.Count > 1)
            {
                section = CreateSectionLocation(section);
                sections.Add(section);
                section = new SectionWrapper();
            }
            return section;
        }
        

        private void DeleteUnions(SectionWrapper section, Document doc, ref UnsplitReport report)
        {
            if (section.Unions.Any())
            {
                while (section.Unions.Any())
                {
                    var union = section.Unions.Dequeue();
                    if (!union.Element.IsValid())
                    {
                        continue;
                    }

                    var id = union.Element.Id;
                    if (id != ElementId.InvalidElementId)
                    {
                        try
                        {
                            // Only inner unions have their point recorded. Unions at the tree end
                            // are deleted without a record. The point is null when the union's
                            // location is not point-based.
                            if (!union.IsEnd)
                            {
                                report.UnionsLocations.Add((union.Element.Location as LocationPoint)?.Point);
                            }
                            doc.Delete(id);
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts one tray into pieces of the maximum length. Worked example, taking a maximum of
        /// 3000 and a minimum of 500 and ignoring the union padding: 7200 gives n = 2 and a final
        /// piece of 1200, so two cuts make 3000, 3000 and 1200. 6300 gives a final piece of 300,
        /// which is too short, so n drops to 1. The 3300 remainder is then cut at 1500 into 1500
        /// and 1800.
        /// </summary>
        private void SplitSingleCableTray(Element cableTray)
        {
            _splittedCableTrays.Clear();
            _splittedCableTrays.Add(cableTray);

            var length = ((LocationCurve)cableTray.Location).Curve.Length.ToMillimeters();
            // Trays no longer than the minimum are left whole. The list still holds the tray, so
            // the list state stays consistent for this call.
            if (length <= _minLength)
                return;

            // The outer connections are saved and removed before cutting, so the new pieces can be
            // reattached at the ends afterwards.
            cableTray.Disconnect(out var start, out var end);

            var n = (int)Math.Truncate(length / _maxLength);
            var finalPiece = length - _maxLength * n;
            bool doesNeedToBeHalfSplitted = false;
            var segmentLength = _maxLength + _unionSize / 2;
            var minLength = _minLength + _unionSize / 2;
            // When the leftover piece would be shorter than the padded minimum, one full cut is
            // dropped. The last two segments are then shared through PlaceFinalPiece instead.
            if (finalPiece < minLength)
            {
                n--;
                doesNeedToBeHalfSplitted = true;
            }

            SplitCableTrayRecursively(cableTray, segmentLength, n);

            if (doesNeedToBeHalfSplitted)
            {
                var finalPieceTray = PlaceFinalPiece(_splittedCableTrays.Last(), minLength, _maxLength, finalPiece);
                if (finalPieceTray != null)
                {
                    _splittedCableTrays.Add(finalPieceTray);
                }
            }

            var firstCableTray = _splittedCableTrays.First();
            var lastCableTray = _splittedCableTrays[_splittedCableTrays.Count - 1];

            // Each saved connector is tried on both the first and the last piece, rather than
            // assuming which piece lies at which end of the original tray.
            if (start != null)
            {
                firstCableTray.TryReconnecting(start);
                lastCableTray.TryReconnecting(start);
            }

            if (end != null)
            {
                firstCableTray.TryReconnecting(end);
                lastCableTray.TryReconnecting(end);
            }
        }

        /// <summary>
        /// Each cut is made on the piece returned by the previous cut, always measuring from that
        /// piece's end point 0. The result is a chain of equal segments from the start. Zero or a
        /// negative count makes no cut.
        /// </summary>
        private void SplitCableTrayRecursively(Element initCableTray, double length, int numOfSplits)
        {
            if (numOfSplits <= 0)
                return;

            var cableTray = SplitCableTray(initCableTray, length);
            _splittedCableTrays.Add(cableTray);
            numOfSplits--;

            SplitCableTrayRecursively(cableTray, length, numOfSplits);
        }

        private Element SplitCableTray(Element cableTray, double splitLen, bool createUnion = true)
        {
            var loc = (LocationCurve)cableTray.Location;
            var curve = loc.Curve;
            var pt0 = curve.GetEndPoint(0);
            // Unit direction from end 0 to end 1. The break point lies splitLen millimetres along
            // it, converted to internal units.
            var vec = curve.GetEndPoint(1).Subtract(pt0).Normalize();
            var internalSplitLength = splitLen.FromMillimeters();
            var ptBreak = pt0.Add(vec.Multiply(internalSplitLength));
            var trayId = BreakCableTray(cableTray.Document, cableTray.Id, ptBreak, AppConfig.UnionWidth);
            var newCableTray = cableTray.Document.GetElement(trayId);

            // The union joins connector 1 of the piece that was cut to connector 0 of the piece
            // returned by BreakCableTray.
            if (createUnion)
            {
                CreateUnion(cableTray, newCableTray);
            }

            return newCableTray;
        }

        private void CreateUnion(Element cableTray, Element newCableTray)
        {
            var connector1 = ((CableTray)cableTray).ConnectorManager.Lookup(1);
            var connector2 = ((CableTray)newCableTray).ConnectorManager.Lookup(0);

            // If the union cannot be created, the error is swallowed, and the split pieces stay
            // without a union between them.
            try
            {
                cableTray.Document.Create.NewUnionFitting(connector1, connector2);
            }
            catch (ArgumentException)
            {
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Splits cable tray on points
        /// </summary>
        /// <param name="cableTray">Cable tray element</param>
        /// <param name="points">Intersection points</param>
        /// <param name="createUnions">Mark if you need to create unions</param>
        /// <returns>List of split cable trays</returns>
        /// <exception cref="ArgumentException">If cableTray element is null</exception>
        /// <exception cref="ArgumentNullException">If points is null</exception>
        public System.Collections.Generic.List<Element> SplitCableTrayByPoints(Element cableTray, System.Collections.Generic.IEnumerable<XYZ>? points, bool createUnions = true)
        {
            // The result always starts with the source tray and gains each piece as it is created,
            // so the list covers the whole original length.
            var result = new System.Collections.Generic.List<Element>();

            if (!cableTray.IsValid())
                throw new ArgumentException(nameof(cableTray));

            if (points == null)
                throw new ArgumentNullException(nameof(points));

            result.Add(cableTray);

            // With no points, the tray is returned as the only entry and its connections are left
            // untouched.
            if (!points.Any())
            {
                return result;
            }

            cableTray.Disconnect(out var start, out var end);

            var doc = cableTray.Document;

            // Points are copied to a list first, so the sequence is enumerated once. Each point is
            // matched to whichever current piece lies under it, because earlier cuts may have
            // moved it off the original element. Points on no piece are skipped.
            foreach (var point in points.ToList())
            {
                var curTray = result.FirstOrDefault(t => ((LocationCurve)t.Location).IsPointOnCurve(point));
                if (curTray == null) {
                    continue;
                }

                var trayId = BreakCableTray(doc, curTray.Id, point, AppConfig.UnionWidth);
                var newCableTray = cableTray.Document.GetElement(trayId);

                result.Add(newCableTray);
                if (createUnions)
                {
                    CreateUnion(curTray, newCableTray);
                }
            }

            // Saved outer connectors are tried on every piece, since any piece could end at an
            // original connection point.
            foreach (var item in result)
            {
                if (start != null)
                {
                    item.TryReconnecting(start);
                }
                if (end != null)
                {
                    item.TryReconnecting(end);
                }
            }
            return result;
        }

        private void AdjustMepCurve(Element mepCurve, XYZ p1, XYZ p2, bool disconnect)
        {
            if (disconnect)
                mepCurve.Disconnect();

            ((LocationCurve)mepCurve.Location).Curve = Line.CreateBound(p1, p2);
        }

        /// <summary>
        /// The last piece is cut only when it is longer than the maximum, beyond a small tolerance.
        /// The cut is at half the maximum plus half the union size. Otherwise null is returned and
        /// no piece is added.
        /// </summary>
        private Element? PlaceFinalPiece(Element cableTray, double minLen, double maxLen, double finalPiece)
        {
            var initLength = ((LocationCurve)cableTray.Location).Curve.Length.ToMillimeters();
            if (initLength.IsAlmostEqual(maxLen) || initLength < maxLen)
            {
                return null;
            }
            var segmentLength = _maxLength / 2 + _unionSize / 2;
            return SplitCableTray(cableTray, segmentLength);
        }

        private void MoveCableTrayUnion(Element newCableTray, Element cableTrayUnion, XYZ vec, XYZ breakPt, XYZ pt0)
        {
            var trayLength = ((LocationCurve)newCableTray.Location).Curve.Length;
            var ptUnionNeed = pt0.Add(vec.Multiply(trayLength));
            var deltaVec = breakPt - ptUnionNeed;
            var doc = newCableTray.Document;
            ElementTransformUtils.MoveElement(doc, cableTrayUnion.Id, deltaVec);
        }
    }
}
