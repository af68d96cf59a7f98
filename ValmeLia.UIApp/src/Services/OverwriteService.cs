/*
 * Replaces the cable tray type and the fitting family symbols of a whole connected run with those
 * of a new cable tray system and size. The public Overwrite entry point first checks the tee
 * fitting and overwrites one-element runs directly. For larger runs it reverts any converted run,
 * unsplits it and rebuilds it through OverwriteRun. It then resplits the run at the former union
 * points, converts it again if needed and joins the new end caps. OverwriteRun sorts the run's
 * nodes, deletes the end caps and elbows, and records then deletes the straights. It retypes the
 * remaining fittings and recreates straights, elbows and end caps of the new type, with each Revit
 * change in its own committed transaction and the reports carrying new elements and error flags
 * between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Services;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using Nice3point.Revit.Toolkit.Utils.TransactionManagers;
using CableTray = Autodesk.Revit.DB.Electrical.CableTray;
using Connector = Autodesk.Revit.DB.Connector;
using ValmeLia.UIApp.Models.Common;
using ICableManagementSystemFactory = ValmeLia.UIApp.Abstractions.ICableManagementSystemFactory;

namespace ValmeLia.UIApp.Services;

/// <summary>
/// Implements IOverwriteService and holds only injected services, with no per-run state, so each
/// call to Overwrite works from the element it is given.
/// </summary>
public class OverwriteService : IOverwriteService
{
    private readonly ITraversalTree _traversalTree;
    private readonly ICableManagementSystemFactory _cmFactory;
    private readonly IConversionService _conversionService;
    private readonly ISplittingService _splittingService;
    private readonly IMessageFactory _msgFactory;
    /// <summary>
    /// Used only when a Straight node is given a non-zero length in CableTrayUpdateDimensions.
    /// </summary>
    private readonly ISharedParametersFactory<HGSharedParameterETIMClass> _sharedParametersFactory;

    public OverwriteService(ITraversalTree traversalTree, ICableManagementSystemFactory cableManagementSystemFactory, IConversionService conversionService, ISplittingService splittingService, IMessageFactory msgFactory, ISharedParametersFactory<HGSharedParameterETIMClass> sharedParametersFactory)
    {
        _traversalTree = traversalTree;
        _cmFactory = cableManagementSystemFactory;
        _conversionService = conversionService;
        _splittingService = splittingService;
        _msgFactory = msgFactory;
        _sharedParametersFactory = sharedParametersFactory;
    }

    /// <summary>
    ///     Handles the Overwrite by first checking the run for validity, splitting it, overwriting it and lastly trying to
    ///     reconnect the references again.
    /// </summary>
    /// <param name="element">Any element from the selected run.</param>
    /// <param name="newDefinition">Selected Value of the type that is to be overwritten with.</param>
    /// <param name="newCableTrayType">CableTrayType that is to be applied to the selected run.</param>
    public void Overwrite(Element element, TypeDefinition newDefinition, CableTrayType newCableTrayType)
    {
        Document document = element.Document;
        // Stops before anything changes when the run has a junction and the new system's tee
        // fitting is not usable; ValidateTee has already shown the error.
        if(!ValidateTee(newCableTrayType, element))
        {
            return;
        }

        // Level and level offset are not requested; only the current CableTrayType from the
        // element data is used here.
        SelectionDataConfiguration data = new()
        {
            GetLevel = false,
            GetLevelZOffset = false
        };
        SelectionData elementData = _cmFactory.GetElementData(element, data);
        // Both lists pair each fitting kind with its family symbol, old system first, so fittings
        // can be matched by kind when moving from an old symbol to a new one.
        IEnumerable<(FittingType, FamilySymbol)> elementSymbols = _cmFactory.GetSystemFittings(elementData.CableTrayType);
        IEnumerable<(FittingType, FamilySymbol)> newSymbols = _cmFactory.GetSystemFittings(newCableTrayType);
        // Counts the run's nodes and, when the run has exactly one node, already overwrites that
        // node in its own transaction.
        int numberOfEnds = HandleSingleElement(element, elementSymbols, newSymbols, newCableTrayType, newDefinition);
        // A count of 1 means the single element was handled above, and 0 means nothing was
        // traversed; in both cases the run steps below are skipped.
        if(numberOfEnds < 2)
        {
            return;
        }

        (bool isConverted, _) = CheckIsConverted(element);
        List<Element> revertedElements = RevertRun(element);
        // Only an element still valid after reverting can start the next traversal; if none is,
        // the method stops with nothing overwritten.
        element = revertedElements.FirstOrDefault(e => e.IsValidObject);
        if(element == null)
        {
            return;
        }

        UnsplitReport unsplitReport = new();

        // The unsplit report keeps the merged trays and the union locations that ResplitRun later
        // uses as split points.
        TransactionManager.Modify(document).Commit((_, _) =>
        {
            unsplitReport = _splittingService.Unsplit(element, ModifyOptionsFactory.CreateModifyRunOrderedOption());
        });

        element = unsplitReport.UnsplittedTrays.FirstOrDefault(e => e.IsValidObject);
        if(element == null || !element.IsValidObject)
        {
            return;
        }

        //Overwrite
        OverwriteReport overwriteReport = OverwriteRun(element, elementSymbols, newSymbols, newCableTrayType, newDefinition);
        element = overwriteReport.NewStraights.FirstOrDefault();

        // Only runs that had unions are split again, each new straight at the saved union
        // locations.
        if(unsplitReport.UnionsLocations.Any())
        {
            TransactionManager.Modify(document).Commit((doc, _) =>
            {
                List<Element> resplittedList = ResplitRun(doc, unsplitReport, overwriteReport);
                if(resplittedList.Any())
                {
                    foreach(Element newElement in resplittedList)
                    {
                        // Split pieces are compared by integer id, so a piece already listed as a
                        // new straight is not added a second time.
                        if(newElement.IsValid() && !overwriteReport.NewStraights.Select(s => s.Id.IntegerValue).Contains(newElement.Id.IntegerValue))
                        {
                            overwriteReport.NewStraights.Add(newElement);
                        }
                    }
                }

                element = overwriteReport.NewStraights.FirstOrDefault();
            });
        }

        // Stays empty when the run was not converted, and ReconnectEndCaps then searches the
        // overwritten straights instead.
        ConversionReport conversionReport = new();
        if(isConverted)
        {
            // When the run was converted, ReconnectEndCaps looks for free connectors on the
            // straights listed in this conversion report.
            conversionReport = Convert(overwriteReport);
        }

        if(overwriteReport.NewEndCaps.Any())
        {
            // RecreateEndCaps only places end caps, so each is joined here to the nearest free
            // straight connector after splitting and conversion are finished.
            TransactionManager.Modify(document).Commit((doc, _) => { ReconnectEndCaps(overwriteReport, conversionReport, isConverted); });
        }

        // Shows the collected overwrite and conversion errors once for the whole run.
        _msgFactory.ShowOverwriteErrors(overwriteReport, conversionReport);
    }

    private int HandleSingleElement(Element element, IEnumerable<(FittingType, FamilySymbol)> elementSymbols, IEnumerable<(FittingType, FamilySymbol)> newSymbols, CableTrayType newCableTrayType, TypeDefinition newDefinition)
    {
        int count = 0;
        TreeNode? currentNode = null;
        // Visits the whole run without order; the last node visited is kept, which for a one-node
        // run is that node.
        _traversalTree.Modify(element, (node) =>
        {
            count++;
            currentNode = node;
        }, ModifyOptionsFactory.CreateModifyRunUnorderedOption());

        // Only a one-node run is overwritten here; larger runs are just counted and left for the
        // run path in Overwrite.
        if(count == 1)
        {
            TransactionManager.Modify(element.Document).Commit((doc, _) =>
            {
                OverwriteNode(currentNode, elementSymbols, newSymbols, newCableTrayType, newDefinition);
            });
        }

        return count;
    }

    private bool ValidateTee(CableTrayType newCableTrayType, Element element)
    {
        // Looked up once; its status only matters if the traversal meets at least one Junction
        // node, so a run without junctions always passes.
        FamilySymbol teeSymbol = _cmFactory.GetSystemFitting(newCableTrayType, FittingType.Tee);
        ReferenceStatus teeStatus = ReferenceStatus.Valid;
        _traversalTree.Modify(element, (node) =>
        {
            if(node.Type == TreeNodeType.Junction)
            {
                teeStatus = _cmFactory.GetFittingStatus(teeSymbol);
            }
        }, ModifyOptionsFactory.CreateModifyRunUnorderedOption());
        if(teeStatus != ReferenceStatus.Valid)
        {
            // Reuses the normal error dialog with an otherwise empty report that carries only the
            // tee flag and status.
            _msgFactory.ShowOverwriteErrors(new OverwriteReport()
            {
                ShowTeeReferenceError = true,
                TeeReferenceStatus = teeStatus
            }, new ConversionReport());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Converts the new Straights.
    /// </summary>
    private ConversionReport Convert(OverwriteReport overwriteReport)
    {
        ConversionReport conversionReport = new();
        // With no new straights there is nothing to convert, and no reference tray is created.
        if(!overwriteReport.NewStraights.Any())
        {
            return conversionReport;
        }

        Document document = overwriteReport.NewStraights.First().Document;
        // The reference tray is made from the first straight before the loop and removed after it,
        // and the report passed by ref collects the results of every ConvertElement call.
        _conversionService.CreateReferenceTray(overwriteReport.NewStraights.First(), document);
        foreach(Element straight in overwriteReport.NewStraights)
        {
            _conversionService.ConvertElement(document, straight, ref conversionReport);
        }

        _conversionService.RemoveReferenceTray(document);

        return conversionReport;
    }

    private List<Element> ResplitRun(Document doc, UnsplitReport uReport, OverwriteReport oReport)
    {
        List<Element> resplitList = new();
        foreach(Element newStraight in oReport.NewStraights)
        {
            // The saved union locations are matched against this straight's curve, and the
            // resulting points are the positions where it is split.
            IEnumerable<XYZ> points = ((LocationCurve)newStraight.Location).GetPointsOnCurve(uReport.UnionsLocations);
            List<Element> splittedElements = _splittingService.SplitCableTrayByPoints(newStraight, points);
            resplitList.AddRange(splittedElements);
        }

        return resplitList;
    }

    private void ReconnectEndCaps(OverwriteReport overwriteReport, ConversionReport conversionReport, bool isConverted)
    {
        // For a converted run the straights in the conversion report are searched, otherwise the
        // overwritten straights.
        ICollection<Element> straights = isConverted ? conversionReport.GetAllStraights() : overwriteReport.NewStraights;
        foreach(Element endCap in overwriteReport.NewEndCaps)
        {
            Connector endCapConnector = endCap.CollectConnectors(ConnectorType.End).GetUnconnectedConnector();
            // The candidate list is rebuilt for each end cap, so a straight connector joined by an
            // earlier end cap is no longer free and is not offered again.
            var connectors = new List<Connector>();
            foreach(Element straight in straights)
            {
                var cons = straight.CollectConnectors(ConnectorType.End).GetUnconnectedConnectors();
                connectors.AddRange(cons.ToList());
            }

            if(connectors.Any())
            {
                // Picks the free straight connector nearest to the end cap connector's origin.
                Connector closestConnector = connectors.GetClosest(endCapConnector.Origin);
                if(closestConnector != null)
                {
                    endCapConnector.ConnectTo(closestConnector);
                }
            }
        }
    }

    private OverwriteReport OverwriteRun(Element element, IEnumerable<(FittingType, FamilySymbol)> elementSymbols, IEnumerable<(FittingType, FamilySymbol)> newSymbols, CableTrayType newCableTrayType, TypeDefinition newDefinition)
    {
        Document document = element.Document;
        OverwriteReport report = new();

        // Buckets filled by the traversal: straights are rebuilt, other nodes are retyped in
        // place, and end caps and elbows are deleted and recreated from their wrappers.
        List<TreeNode> straights = [];
        List<TreeNode> other = [];
        List<EndCapWrapper> endCaps = [];
        List<ElbowWrapper> elbows = [];
        List<ElementId> endCapsIds = [];

        FamilySymbol teeSymbol = _cmFactory.GetSystemFitting(newCableTrayType, FittingType.Tee);
        // Statuses are read up front, but an invalid one raises its error flag only when the run
        // actually has a junction or an end cap.
        report.TeeReferenceStatus = _cmFactory.GetFittingStatus(teeSymbol);

        FamilySymbol endCapSymbol = _cmFactory.GetSystemFitting(newCableTrayType, FittingType.End);
        report.EndCapStatus = _cmFactory.GetFittingStatus(endCapSymbol);

        //Collect information from every node of the run

        _traversalTree.Modify(element, node =>
        {
            // Nodes whose element is no longer valid are skipped and reach no bucket.
            if(node.Element.IsValidObject)
            {
                //Check Status depending on the type of the element an store the answer in the report
                switch(node.Type)
                {
                    //Check the teeStatus and store the Id for the Deconnection-transaction
                    case TreeNodeType.Junction:
                    {
                        if(report.TeeReferenceStatus != ReferenceStatus.Valid)
                        {
                            report.ShowTeeReferenceError = true;
                        }

                        other.Add(node);
                        break;
                    }
                    case TreeNodeType.ChangeDirection:
                    {
                        // A direction change at an end of the run is retyped in place with the
                        // other fittings; any other is deleted and recreated between the new
                        // straights.
                        if(node.IsEnd)
                        {
                            other.Add(node);
                        }
                        else
                        {
                            // The wrapper is made while the elbow still exists, so it keeps the
                            // locations of its connected connectors for RecreateElbows.
                            elbows.Add(item: new ElbowWrapper(node.Element));
                        }

                        break;
                    }
                    case TreeNodeType.UnconvertedStraight:
                    {
                        straights.Add(node);
                        break;
                    }
                    default:
                    {
                        // Matched against the old system's end cap symbol; nodes that do not match
                        // go to other and are retyped by fitting kind.
                        if(CheckIsEndCap(elementSymbols, node))
                        {
                            if(report.EndCapStatus != ReferenceStatus.Valid)
                            {
                                report.ShowEndCapReferenceError = true;
                            }

                            endCaps.Add(new EndCapWrapper(node.Element));
                            endCapsIds.Add(node.Element.Id);
                        }
                        else
                        {
                            other.Add(node);
                        }

                        break;
                    }
                }
            }
        }, ModifyOptionsFactory.CreateModifyRunUnorderedOption());

        //Move the whole procedure for disassembling the run to this transaction to avoid disassembling the elements too early
        TransactionManager.Modify(document).Commit((doc, _) =>
        {
            // End caps and then elbows are deleted before the straights are disconnected, so those
            // straight ends are already free when recorded; the elbows are rebuilt from their
            // saved locations instead.
            endCapsIds.ForEach(id => { doc.Delete(id); });
        });

        TransactionManager.Modify(document).Commit((doc, _) => { elbows.ForEach(e => { doc.Delete(e.Element.Id); }); });

        // Warnings are suppressed only when a tee or end cap reference error was found, and the
        // matching end call is guarded by the same condition, even when a later step throws.
        if(report.ShowTeeReferenceError || report.ShowEndCapReferenceError)
        {
            document.Application.SuppressAllWarningsStart();
        }

        try
        {
            List<StraightWrapper> disconnected = new();
            // ToList drives the lazy DisconnectStraights inside this transaction, so every
            // straight is recorded and deleted before any other node is retyped.
            TransactionManager.Modify(document).Commit((doc, _) => { disconnected = DisconnectStraights(doc, straights).ToList(); });

            // Fittings are retyped after the straights are gone and before new straights exist, so
            // new straights reconnect to fittings that already carry the new symbol and size.
            TransactionManager.Modify(document).Commit((doc, _) => { other.ForEach(node => { OverwriteNode(node, elementSymbols, newSymbols, newCableTrayType, newDefinition); }); });
            TransactionManager.Modify(document).Commit((doc, _) =>
            {
                // ToList runs the lazy RecreateStraights within this transaction; each new tray
                // reconnects to saved connectors or to free connectors of the retyped other nodes.
                report.NewStraights = RecreateStraights(newCableTrayType, newDefinition, doc, disconnected, other).ToList();
            });
            // Elbows are placed between free connectors of the new straights, so this step must
            // follow their creation.
            TransactionManager.Modify(document).Commit((doc, _) => { RecreateElbows(doc, report.NewStraights, elbows, ref report); });
            // End caps are only placed here; Overwrite joins them to straights later.
            TransactionManager.Modify(document).Commit((doc, _) => { report.NewEndCaps = RecreateEndCaps(endCaps, doc, newDefinition, newCableTrayType).ToList(); });
        }
        finally
        {
            if(report.ShowTeeReferenceError || report.ShowEndCapReferenceError)
            {
                document.Application.SuppressAllWarningsEnd();
            }
        }

        return report;
    }

    private static bool CheckIsEndCap(IEnumerable<(FittingType, FamilySymbol)> elementSymbols, TreeNode node)
    {
        // The old system's End symbol is looked up on each call; if the list has no End entry, the
        // default pair's symbol is null.
        return node.Element.GetTypeId() == elementSymbols.FirstOrDefault((item) => item.Item1 == FittingType.End).Item2?.Id;
    }

    private void RecreateElbows(Document doc, ICollection<Element> newStraights, List<ElbowWrapper> elbows, ref OverwriteReport report)
    {
        List<Element> newElbows = new();

        foreach(ElbowWrapper elbowWrapper in elbows)
        {
            // Elbows not recorded with exactly two connected locations are skipped and not
            // recreated; a null wrapper is skipped too, because the null result is not 2.
            if(elbowWrapper?.ConnectedConnectorsLocations.Count != 2)
            {
                continue;
            }

            // Each saved location gets the nearest free straight connector; connectors already
            // joined by earlier elbows are no longer free and drop out of later searches.
            Connector connector1 = GetOpenConnectorClosestToPoint(elbowWrapper.ConnectedConnectorsLocations[0], newStraights);
            Connector connector2 = GetOpenConnectorClosestToPoint(elbowWrapper.ConnectedConnectorsLocations[1], newStraights);
            if(connector1 == null || connector2 == null)
            {
                continue;
            }

            // The two connectors are ordered so the lower one by Z is passed first to
            // NewElbowFitting.
            if(connector1.Origin.Z > connector2.Origin.Z)
            {
                (connector1, connector2) = (connector2, connector1);
            }

            try
            {
                FamilyInstance elbow = doc.Create.NewElbowFitting(connector1, connector2);
                newElbows.Add(elbow);
            }
            catch(Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                report.ShowElbowPlacementError = true;
            }
        }

        // Replaces any earlier elbow list in the report with the elbows created in this call.
        report.NewElbows = newElbows;
    }

    private Connector GetOpenConnectorClosestToPoint(XYZ point, ICollection<Element> newStraights)
    {
        // Returns null both for an empty straight list and when every end connector of the
        // straights is already connected.
        if(!newStraights.Any())
        {
            return null;
        }

        var newConnectors = new List<Connector>();
        foreach(Element straight in newStraights)
        {
            // Collected fresh on each call, so connections made since the previous call are taken
            // into account.
            IEnumerable<Connector> connectors = straight.CollectConnectors(ConnectorType.End).GetUnconnectedConnectors();

            newConnectors.AddRange(connectors);
        }

        if(newConnectors.Any())
        {
            return newConnectors.ToList().GetClosest(point);
        }

        return null;
    }

    /// <summary>
    /// Recreates and places the endcap of the selected run.
    /// </summary>
    private List<Element> RecreateEndCaps(List<EndCapWrapper> endCaps, Document doc, TypeDefinition definition, CableTrayType cableTrayType)
    {
        var symbol = _cmFactory.GetSystemFitting(cableTrayType, FittingType.End);

        // The symbol must be active before instances of it can be placed in the document.
        if(!symbol.IsActive)
        {
            symbol.Activate();
        }

        List<Element> elements = new();
        // One template instance at the origin on the level nearest zero is copied for every end
        // cap and deleted after the loop, so only the copies remain.
        FamilyInstance templateEndCap = doc.Create.NewFamilyInstance(XYZ.Zero, symbol: symbol, doc.GetLevelClosestToZero(), StructuralType.NonStructural);

        foreach(EndCapWrapper endCap in endCaps)
        {
            // Copying with the saved transform places and orients the copy like the old end cap;
            // an empty or invalid copy id skips that end cap.
            ElementId elementId = ElementTransformUtils.CopyElements(doc, new List<ElementId> {templateEndCap.Id}, doc, endCap.Transform, new CopyPasteOptions()).FirstOrDefault();
            if(elementId == null || elementId == ElementId.InvalidElementId)
            {
                continue;
            }

            Element element = doc.GetElement(elementId);
            XYZ previousLocation = ((LocationPoint)element.Location).Point;
            // A remaining offset to the saved origin is removed by a move: a copy at (1,0,0) with
            // saved origin (1,2,0) moves by (0,2,0).
            if(!previousLocation.IsAlmostEqualTo(endCap.Origin))
            {
                XYZ differenceVector = endCap.Origin - previousLocation;
                ElementTransformUtils.MoveElement(doc, elementId, differenceVector);
            }

            // Sized after placement, so the cap takes the new definition's dimensions.
            element.CableTrayFittingUpdateDimensions(definition);
            elements.Add(element);
        }

        doc.Delete(templateEndCap.Id);

        return elements;
    }

    private IEnumerable<Element> RecreateStraights(CableTrayType newCableTrayType, TypeDefinition newDefinition, Document doc, IEnumerable<StraightWrapper> disconnected, IEnumerable<TreeNode> otherNodes)
    {
        //Restore all existing straights
        foreach(StraightWrapper straight in disconnected)
        {
            // The new tray runs between the saved connector origins on the saved level with the
            // new type; as an iterator this only runs when enumerated, inside the caller's
            // transaction.
            CableTray newTray = CableTray.Create(doc, newCableTrayType.Id, straight.StartPoint, straight.EndPoint, straight.LevelId);

            newTray.CableTrayUpdateDimensions(newDefinition);

            // A vertical tray's rotation is set from the reversed X axis of the old start
            // connector, with angle 0.
            if(newTray.GetStraightOrientation() == Orientation.Vertical)
            {
                XYZ referenceVector = CreateReferenceVector(straight.StartTransform);
                newTray.UpdateVerticalTrayRotation(referenceVector, 0);
            }

            // Each tray reconnects as soon as it is created, before later trays from the same list
            // exist.
            ReconnectAfterOverwrite(doc, straight, newTray, otherNodes);
            yield return newTray;
        }
    }

    private static void ReconnectAfterOverwrite(Document doc, StraightWrapper straight, CableTray newTray, IEnumerable<TreeNode> otherNodes, bool adjustLength = true)
    {
        // The new tray's free connectors are read once and shared by the start and end
        // reconnection.
        IEnumerable<Connector> connectorsStraight = newTray.CollectConnectors(ConnectorType.End).GetUnconnectedConnectors();

        if(straight.StartConnected != null)
        {
            ReconnectTray(straight.StartConnected, newTray, connectorsStraight, otherNodes);
        }

        if(straight.EndConnected != null)
        {
            ReconnectTray(straight.EndConnected, newTray, connectorsStraight, otherNodes);
        }
    }

    private static void ReconnectTray(Connection connection, CableTray newTray, IEnumerable<Connector> connectorsStraight, IEnumerable<TreeNode> otherNodes)
    {
        if(connection == null)
        {
            return;
        }

        if(connection.Connector != null && connection.Connector.IsValidObject)
        {
            // If the tray's nearest free connector lies at the saved connector's origin the tray
            // is joined directly; otherwise it is first extended to the connector's current
            // position.
            if(connectorsStraight.GetClosest(connection.Connector.Origin).Origin.IsAlmostEqualTo(connection.Connector.Origin))
            {
                newTray.TryReconnecting(connection.Connector.Owner);
            }
            else
            {
                ExtendAndReconnect(connection.Connector, newTray);
            }
        }
        else
        {
            // When the saved connector is no longer valid, the saved location is used instead and
            // matched against free connectors of the retyped other nodes.
            if(connection.Location == null || !otherNodes.Any())
            {
                return;
            }

            IEnumerable<TreeNode> validOtherNodes = otherNodes.Where(n => n.Element.IsValidObject);
            if(!validOtherNodes.Any())
            {
                return;
            }

            List<Connector> otherFreeConnectors = new();
            foreach(TreeNode node in validOtherNodes)
            {
                IEnumerable<Connector> nodeFreeConnectors = node.Element.CollectConnectors(ConnectorType.End).GetUnconnectedConnectors();
                otherFreeConnectors.AddRange(nodeFreeConnectors.ToList());
            }

            if(!otherFreeConnectors.Any())
            {
                return;
            }
            var closestConnector = otherFreeConnectors.GetClosest(connection.Location);
            // A free connector exactly at the saved location is joined directly; a nearest one
            // elsewhere makes the tray extend to it first.
            if(closestConnector.Origin.IsAlmostEqualTo(connection.Location))
            {
                newTray.TryReconnecting(closestConnector);
            }
            else
            {
                ExtendAndReconnect(closestConnector, newTray);
            }
        }
    }

    private static void ExtendAndReconnect(Connector savedConnector, CableTray newTray)
    {
        // Regenerate updates geometry changed earlier in the open transaction, and the connector
        // is fetched again by id so its origin comes from the owner's current connectors.
        newTray.Document.Regenerate();
        Connector currentConnector = savedConnector.Owner.CollectConnectors(ConnectorType.End).GetConnector(savedConnector.Id);
        newTray.Extend(currentConnector.Origin);
        newTray.TryReconnecting(savedConnector.Owner);
    }

    public XYZ CreateReferenceVector(Transform startTransform)
    {
        // Returns the reversed X axis of the old start connector's coordinate system, used as the
        // reference for vertical tray rotation.
        return startTransform.BasisX.Negate();
    }

    /// <summary>
    /// Deconnects the given straights.
    /// </summary>
    /// <param name="doc">Document of the project.</param>
    /// <param name="straights">Currently the last Straights of the selected run.</param>
    private IEnumerable<StraightWrapper> DisconnectStraights(Document doc, IEnumerable<TreeNode> straights)
    {
        foreach(TreeNode node in straights)
        {
            var wrapper = new StraightWrapper();
            // Connector ids 0 and 1 are taken as the straight's start and end throughout this
            // method.
            ConnectorSet connectors = node.Element.CollectConnectors(ConnectorType.End);

            Transform startTransform = connectors.GetConnector(id: 0).CoordinateSystem;
            Transform endTransform = connectors.GetConnector(id: 1).CoordinateSystem;
            // Mapping the zero point through a connector transform gives that connector's origin,
            // which becomes the new tray's end point.
            wrapper.StartPoint = startTransform.OfPoint(XYZ.Zero);
            wrapper.EndPoint = endTransform.OfPoint(XYZ.Zero);
            wrapper.StartTransform = startTransform;
            wrapper.EndTransform = endTransform;
            // Disconnect returns the connector each end was attached to, or null for a free end;
            // these and their origins are saved for ReconnectTray.
            node.Element.Disconnect(out Connector startConnected, out Connector endConnected, startConnectionId: 0, endConnectionId: 1);
            if(startConnected != null)
            {
                var startConnection = new Connection
                {
                    Connector = startConnected,
                    Location = startConnected.Origin
                };
                wrapper.StartConnected = startConnection;
            }

            if(endConnected != null)
            {
                var endConnection = new Connection
                {
                    Connector = endConnected,
                    Location = endConnected.Origin
                };
                wrapper.EndConnected = endConnection;
            }

            Level referenceLevel = ((MEPCurve)node.Element).ReferenceLevel;
            // A straight without a reference level gives a null LevelId.
            wrapper.LevelId = referenceLevel?.Id;
            yield return wrapper;
            // The element is deleted only when the caller asks for the next wrapper, so the last
            // straight is deleted when enumeration finishes; stopping early would leave later
            // straights in place.
            doc.Delete(node.Element.Id);
        }
    }

    private void OverwriteNode(TreeNode node, IEnumerable<(FittingType, FamilySymbol)> elementSymbols, IEnumerable<(FittingType, FamilySymbol)> newSymbols, CableTrayType newCableTrayType, TypeDefinition newDefinition)
    {
        // Straights and junctions are handled by node type before the end cap check, and any node
        // left is retyped by its current fitting kind.
        if(node.Type == TreeNodeType.UnconvertedStraight)
        {
            ChangeTypeUnconvertedStraight(node, newCableTrayType, newDefinition);
            return;
        }

        if(node.Type == TreeNodeType.Junction)
        {
            FamilySymbol newSymbol = newSymbols.FirstOrDefault((item) => item.Item1 == FittingType.Tee).Item2;
            ChangeSymbol(node, FittingType.Tee, newSymbol, newDefinition);
            return;
        }

        // if End, recreate with the new type and delete the old one
        if(CheckIsEndCap(elementSymbols, node))
        {
            var wrapper = new EndCapWrapper(node.Element);
            // The replacement is placed from the old end cap's transform before the old one is
            // deleted; nothing connects it here.
            RecreateEndCaps([wrapper], node.Element.Document, newDefinition, newCableTrayType);
            node.Element.Document.Delete(node.Element.Id);
            return;
        }


        try
        {
            (FittingType type, FamilySymbol symbol) = GetCurrentTypeAndSymbol(node, elementSymbols, newSymbols);
            ChangeSymbol(node, type, symbol, newDefinition);
        }
        // if argument exception (type == undefined)
        catch(ArgumentException) { }
    }

    private (FittingType, FamilySymbol) GetCurrentTypeAndSymbol(TreeNode node, IEnumerable<(FittingType, FamilySymbol)> elementSymbols, IEnumerable<(FittingType, FamilySymbol)> newSymbols)
    {
        Element element = node.Element.Document.GetElement(node.Element.GetTypeId());
        FamilySymbol currentFamilySymbol = element as FamilySymbol;
        if(currentFamilySymbol == null)
        {
            throw new ArgumentException($"node can only contain Elements convertible to FamilyInstance");
        }

        (FittingType currentType, _) = elementSymbols.FirstOrDefault((item) => item.Item2?.Id == currentFamilySymbol.Id);
        if(currentType == FittingType.Undefined)
        {
            throw new ArgumentException($"{nameof(node)} is of Type {FittingType.Undefined}");
        }

        (FittingType type, FamilySymbol symbol) = newSymbols.FirstOrDefault((item) => item.Item1 == currentType);
        // The new system may have no fitting of this kind, which leaves nothing to change to.
        if(symbol == null)
        {
            throw new ArgumentException($"{nameof(newSymbols)} has no fitting of Type {currentType}");
        }
        return (type, symbol);
    }

    private void ChangeTypeUnconvertedStraight(TreeNode node, CableTrayType cableTrayType, TypeDefinition definition)
    {
        // Changes the type in place, keeping the element itself, then applies the new size.
        node.Element.ChangeTypeId(cableTrayType.Id);
        node.Element.CableTrayUpdateDimensions(definition);
    }

    /// <summary>
    /// Change the symbol of the selected TreeNode to the newSymbol
    /// </summary>
    /// <param name="type">FittingType of the new Symbol</param>
    private void ChangeSymbol(TreeNode node, FittingType type, FamilySymbol newSymbol, TypeDefinition definition)
    {
        node.Element.ChangeTypeId(newSymbol.Id);
        // The fitting kind decides below whether height and width are swapped.
        CableTrayUpdateDimensions(node, type, definition);
    }

    #region Supporting Methods

    /// <summary>
    /// Revert the run to a cabletraytype available in the doc to prevent errors when changing the symboltype.
    /// </summary>
    private List<Element> RevertRun(Element element)
    {
        List<Element> result = new();
        // Revert works on the whole run; when it returns nothing the original element is used, so
        // the result always holds at least one element.
        IEnumerable<Element> reverted = _conversionService.Revert(element, ModifyOptionsFactory.CreateModifyRunUnorderedOption());
        result.AddRange(reverted);
        if(!reverted.Any())
        {
            result.Add(element);
        }

        return result;
    }

    /// <summary>
    /// Checks if any of the nodes are of type straight.
    /// </summary>
    private (bool isConverted, ElementId unionId) CheckIsConverted(Element element)
    {
        bool isConverted = false;
        ElementId unionId = ElementId.InvalidElementId;
        // This traverses the element's whole run. If several unions are found, the last one
        // visited is returned.
        _traversalTree.Modify(element, (node) =>
        {
            //As soon as a straight is encountered, the data will writted into the variable
            if(node.Type == TreeNodeType.Straight)
            {
                isConverted = true;
            }
            //As soon as a union is encountered, the data will writted into the variable
            else if(node.Type == TreeNodeType.Union)
            {
                unionId = node.Element.Id;
            }
        }, ModifyOptionsFactory.CreateModifyRunUnorderedOption());

        return (isConverted, unionId);
    }

    /// <summary>
    /// Changes the dimensions of the tray to the new definition.
    /// </summary>
    private void CableTrayUpdateDimensions(TreeNode node, FittingType type, TypeDefinition definition, double length = 0)
    {
        // Parameters are found by these names, and a missing or read-only parameter is skipped.
        Parameter heightParameter = node.Element.LookupParameter("Cable Tray Height");
        Parameter widthParameter = node.Element.LookupParameter("Cable Tray Width");
        if(heightParameter != null && !heightParameter.IsReadOnly)
        {
            // Inside and outside vertical bends swap the sizes: with Width 300 and Height 60 mm
            // such a bend gets Height 300 mm and Width 60 mm, while other fittings take them
            // unchanged, converted from millimetres to Revit internal units.
            heightParameter.Set(type == FittingType.InsideVerticalBend || type == FittingType.OutsideVerticalBend
                ? ((double)definition.Width).FromMillimeters()
                : ((double)definition.Height).FromMillimeters());
        }

        if(widthParameter != null && !widthParameter.IsReadOnly)
        {
            widthParameter.Set(type == FittingType.InsideVerticalBend || type == FittingType.OutsideVerticalBend
                ? ((double)definition.Height).FromMillimeters()
                : ((double)definition.Width).FromMillimeters());
        }

        // A length of zero, the default, is never written; a non-zero length is set only on
        // Straight nodes and only if the shared parameter is found.
        if(length != 0)
        {
            if(node.Type == TreeNodeType.Straight)
            {
                Parameter lengthParam = _sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.Length, node.Element);
                lengthParam?.Set(length);
            }
        }
    }

    #endregion
}
