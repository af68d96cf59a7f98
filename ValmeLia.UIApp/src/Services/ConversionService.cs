/*
 * Replaces Revit cable trays along a connected run with copies of a straight fitting family, and
 * can turn those straights back into cable trays. Convert opens a transaction group and places a
 * temporary reference instance of the tray type's straight fitting. It then lets the traversal
 * tree visit each connected node, calling ConvertElement on it, and finally deletes the reference.
 * ConvertElement copies that reference into the tray's position, moves it onto the tray's start
 * point, writes the tray's length into the length shared parameter, moves the connections across
 * and deletes the tray. Revert walks a run the other way, rebuilding a cable tray from each
 * straight node's stored data. The reference instance, its symbol and the tray type are held in
 * fields, so CreateReferenceTray must run before ConvertElement is called.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Services;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TransactionManager = Nice3point.Revit.Toolkit.Utils.TransactionManager;

namespace ValmeLia.UIApp.Services
{
    public class ConversionService : IConversionService
    {
        /// <summary>
        /// Resolves the tray type and straight fitting symbol for CreateReferenceTray, and the
        /// stored element data that Revert rebuilds trays from.
        /// </summary>
        private ICableManagementSystemFactory _cmFactory;
        private ISharedParametersFactory<HGSharedParameterETIMClass> _sharedParametersFactory;
        /// <summary>
        /// These three fields are written by CreateReferenceTray and read during the same Convert
        /// run: ConvertElement copies _straightFamilyInstanceReference and RemoveReferenceTray
        /// deletes it.
        /// </summary>
        private CableTrayType _cableTrayType;
        private FamilySymbol _symbolStraight;
        private FamilyInstance _straightFamilyInstanceReference;

        /// <summary>
        /// Service for traversing the connected elements
        /// </summary>
        private readonly ITraversalTree _traversalTree;

        /// <summary>
        /// Supplies the preference that decides whether trays outside the configured length range
        /// are still converted.
        /// </summary>
        private readonly IUserService _userService;

        /// <summary>
        /// Constructor for DI to pass in services
        /// </summary>
        /// <param name="traversalTree"></param>
        /// <param name="userService"></param>
        public ConversionService(ITraversalTree traversalTree, IUserService userService, ICableManagementSystemFactory cmFactory, ISharedParametersFactory<HGSharedParameterETIMClass> sharedParametersFactory)
        {
            _traversalTree = traversalTree;
            _userService = userService;
            _cmFactory = cmFactory;
            _sharedParametersFactory = sharedParametersFactory;
        }

        /// <summary>
        /// Method for converting selected Cable tray element to Braroren equivalent
        /// </summary>
        /// <param name="element"></param>
        public ConversionReport Convert(Element element, IModifyOptions options)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            // The document is taken from the element, which is why a null element is rejected
            // first.
            var doc = element.Document;

            var report = new ConversionReport();

            // Every inner transaction belongs to this group, and assimilating it makes the whole
            // run a single undo step.
            TransactionManager
                .Modify(doc, settings => settings.GroupTransaction.SetName("ValmeLia - Convert Run").DisableModalHandling())
                .Assimilate((doc, transactionGroup) =>
                {
                    CreateReferenceTray(element, doc);

                    // Without a reference instance there is nothing to copy from, so the traversal
                    // is skipped and the report is returned as it stands.
                    if (_straightFamilyInstanceReference == null)
                    {
                        return;
                    }
                    // The traversal visits each node reachable from the selected element under the
                    // given options, and every visit may add entries to the shared report.
                    _traversalTree.Modify(element, node => ConvertElement(doc, node.Element, ref report), options);

                    // The reference instance only exists as a copy source, so it is deleted once
                    // the traversal has finished.
                    RemoveReferenceTray(doc);

                });
            return report;
        }

        /// <summary>
        /// Method for converting selected straight length element from Braroren to Autodesk equivalent
        /// </summary>
        /// <param name="element"></param>
        public IList<Element> Revert(Element element, IModifyOptions options)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            var revertedElements = new List<Element>();
            var doc = element.Document;

            var config = new SelectionDataConfiguration();

            TransactionManager
                .Modify(doc, settings => settings.GroupTransaction.SetName("ValmeLia - Revert Run").DisableModalHandling())
                .Assimilate((doc, transactionGroup) =>
                {
                    // All straights are rebuilt inside one transaction within the group.
                    TransactionManager.Modify(doc).Commit((doc, transaction) =>
                    {
                        _traversalTree.Modify(element, node =>
                        {
                            // Only straight nodes are rebuilt; every other node type in the run is
                            // left as it is.
                            if (node.Type == TreeNodeType.Straight)
                            {
                                // The data is read before anything is disconnected or deleted,
                                // because it supplies the tray type, level and size for the new
                                // tray.
                                var data = _cmFactory.GetElementData(node.Element, config);

                                // Connectors 1 and 2 are detached first, and the partners they
                                // were joined to are handed back so the new tray can be joined to
                                // them.
                                node.Element.Disconnect(out var disconnectedConnector1, out var disconnectedConnector2, 1, 2);

                                var connectors = node.Element.CollectConnectors(ConnectorType.End);

                                // The new tray spans the origins of the straight's end connectors
                                // 1 and 2, so it takes the straight's place and length.
                                var cableTray = CableTray.Create(doc, data.CableTrayType.Id, connectors.GetConnector(1).Origin, connectors.GetConnector(2).Origin, data.Level.Id);

                                var widthParameter = cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM);
                                // Definition sizes are in millimetres and are converted to Revit's
                                // internal feet, e.g. 300 mm becomes about 0.984 ft; a size
                                // parameter the tray lacks is skipped.
                                widthParameter?.Set(((double)data.Definition.Width).FromMillimeters());

                                var heightParameter = cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM);
                                heightParameter?.Set(((double)data.Definition.Height).FromMillimeters());

                                // A vertical tray takes its rotation from the straight it
                                // replaces.
                                if (cableTray.GetStraightOrientation() == Orientation.Vertical)
                                {
                                    cableTray.UpdateRotation(node.Element);
                                }

                                if (disconnectedConnector1 != null)
                                {
                                    cableTray.TryReconnecting(disconnectedConnector1);
                                }
                                if (disconnectedConnector2 != null)
                                {
                                    cableTray.TryReconnecting(disconnectedConnector2);
                                }

                                // The straight is deleted only after the new tray has been joined,
                                // and the node is pointed at the new tray so that the returned
                                // list holds the new trays.
                                doc.Delete(node.Element.Id);
                                node.Element = cableTray;
                                revertedElements.Add(node.Element);
                            }
                        },
                            options);
                    });
                });

            return revertedElements;
        }

        /// <summary>
        /// Converts one node; an invalid element or any element outside the cable tray category
        /// (fittings, for example) is skipped without an entry in the report.
        /// </summary>
        public void ConvertElement(Document doc, Element element, ref ConversionReport report)
        {
            if (!element.IsValid())
            {
                return;
            }

            if (!element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
            {
                return;
            }

            // When the user has not allowed out-of-range conversion, a tray whose rounded length
            // falls outside the configured bounds is recorded in InvalidStraights with its length
            // and left in place.
            if (!_userService.GetPreference<bool>(UserSetting.ConvertElementsExceedingMinMax))
            {
                var (lengthIsValid, length) = IsCableTrayLengthValidForConversion(element);

                if (!lengthIsValid)
                {
                    report.InvalidStraights.Add((element, length));
                    return;
                }
            }

            // The transform is built from the tray's end connector 1 while the tray still exists
            // and is connected.
            var newTransform = ConstructTransformFromCableTray(element);
            FamilyInstance newStraightFitting = null;

            TransactionManager
                .Modify(doc)
                .Commit((doc, transaction) =>
                    {
                        // The copy is given the tray's own level.
                        newStraightFitting = CreateNewStraightFitting(doc, newTransform, element, _straightFamilyInstanceReference, _symbolStraight, doc.GetElement(element.LevelId) as Level);

                        if (newStraightFitting == null)
                        {
                            return;
                        }

                        // The copy lands where the transform puts it, so it is shifted by the
                        // difference between the tray's start point (curve end 0) and the copy's
                        // location point.
                        var cableTrayPoint = (element.Location as LocationCurve).Curve.GetEndPoint(0);
                        var newStraightPoint = (newStraightFitting.Location as LocationPoint);
                        newStraightFitting.Location.Move(cableTrayPoint - newStraightPoint.Point);

                        // CURVE_ELEM_LENGTH is in internal feet and is written unchanged; if the
                        // length shared parameter is missing, the copy keeps the reference's
                        // length.
                        var cableTrayRealLength = element.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble();

                        var lengthSharedParameter = _sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.Length, newStraightFitting, "EN");
                        if (lengthSharedParameter == null)
                        {
                            return;
                        }
                        lengthSharedParameter.Set(cableTrayRealLength);
                    });

            report.NewStraights.Add(newStraightFitting);

            // A second transaction moves the connections: connectors 0 and 1 of the tray are
            // detached, each former partner is offered to the new straight, and then the tray is
            // deleted.
            TransactionManager
                .Modify(doc)
                .Commit((doc, transaction) =>
                {
                    //Reconnect CableTray, connectors 0 and 1
                    element.Disconnect(out var disconnectedConnector0, out var disconnectedConnector1, 0, 1);

                    if (disconnectedConnector0 != null)
                    {
                        newStraightFitting.TryReconnecting(disconnectedConnector0);
                    }

                    if (disconnectedConnector1 != null)
                    {
                        newStraightFitting.TryReconnecting(disconnectedConnector1);
                    }

                    doc.Delete(element.Id);
                    element = newStraightFitting;
                });
        }

        /// <summary>
        /// Resolves the tray type and its straight fitting symbol from the element, activates the
        /// symbol when needed because an inactive symbol cannot be placed, and places one instance
        /// at the origin on the level closest to zero as the copy source.
        /// </summary>
        public void CreateReferenceTray(Element element, Document doc)
        {
            TransactionManager
                .Modify(doc)
                .Commit((doc, transaction) =>
                {
                    _cableTrayType = _cmFactory.GetElementCableTrayType(element);
                    _symbolStraight = _cmFactory.GetSystemFitting(_cableTrayType, FittingType.Straight);

                    if (!_symbolStraight.IsActive)
                    {
                        _symbolStraight.Activate();
                    }

                    _straightFamilyInstanceReference = doc.Create.NewFamilyInstance(XYZ.Zero, _symbolStraight, doc.GetLevelClosestToZero(), StructuralType.NonStructural);
                });
        }

        /// <summary>
        /// Deletes the instance placed by CreateReferenceTray in its own transaction.
        /// </summary>
        public void RemoveReferenceTray(Document doc)
        {
            TransactionManager
                .Modify(doc)
                .Commit((doc, transaction) =>
                {
                    doc.Delete(_straightFamilyInstanceReference.Id);
                });
        }

        /// <summary>
        /// Builds the new straight by copying the reference instance with the transform, so the
        /// copy inherits its type and parameter values. The transform's origin is overwritten
        /// before copying, so only its basis vectors come from the tray connector. Returns null
        /// when the copy yields no id.
        /// </summary>
        private FamilyInstance CreateNewStraightFitting(Document doc, Transform transform, Element cableTray, FamilyInstance straightReference, FamilySymbol straightSymbol, Level level)
        {
            if (straightReference == null)
            {
                throw new ArgumentNullException(nameof(straightReference));
            }

            var connectorSetCableTray = cableTray.CollectConnectors(ConnectorType.End);
            var cableTrayConnector = connectorSetCableTray.GetConnector(0);
            var cableTrayCoordinateSystem = cableTrayConnector.CoordinateSystem;

            var connectorSetStraight = straightReference.GetConnectors(ConnectorsType.All, ConnectorType.End);
            var straightReferenceConnector = connectorSetStraight.First();

            var copyOptions = new CopyPasteOptions();
            // Apply transform for new fitting
            transform.Origin = new XYZ(3, 3, 1);
            var elementId = ElementTransformUtils.CopyElements(doc, new List<ElementId>() { straightReference.Id }, doc, transform, copyOptions).FirstOrDefault();
            if (elementId == null)
            {
                return default;
            }
            return doc.GetElement(elementId) as FamilyInstance;
        }

        private Transform ConstructTransformFromCableTray(Element cableTray)
        {
            // Uses the coordinate system of end connector 1 and re-orders its axes through
            // NegateTransformCableTray.
            var transform = cableTray.CollectConnectors(ConnectorType.End).GetConnector(1).CoordinateSystem;

            return NegateTransformCableTray(transform);
        }

        private Transform ConstructTransformFromConvertedStraight(Element straight)
        {
            var transformStraight = straight.CollectConnectors(ConnectorType.End).GetConnector(1).CoordinateSystem;

            return NegateTransformStraight(transformStraight);
        }

        private Transform NegateTransformStraight(Transform transformStraight)
        {
            // Reverses X and Y and keeps Z, so a BasisX of (1,0,0) becomes (-1,0,0); the origin is
            // carried over from the source transform.
            return new Transform(transformStraight)
            {
                BasisX = transformStraight.BasisX.Negate(),
                BasisY = transformStraight.BasisY.Negate(),
                BasisZ = transformStraight.BasisZ
            };
        }

        private Transform NegateTransformCableTray(Transform transformCableTray)
        {
            // Re-orders the axes while staying right-handed: for a connector with X (0,1,0), Y
            // (0,0,1) and Z (1,0,0), the result has BasisX (1,0,0), BasisY (0,-1,0) and BasisZ
            // (0,0,-1).
            return new Transform(transformCableTray)
            {
                BasisX = transformCableTray.BasisZ,
                BasisY = transformCableTray.BasisX.Negate(),
                BasisZ = transformCableTray.BasisY.Negate()
            };
        }

        /// <summary>
        /// Method check if cableTray provided is between accepted length (100 - 2000)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private (bool, double) IsCableTrayLengthValidForConversion(Element element)
        {
            if (!element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
            {
                throw new ArgumentException("element have to be of category OST_CableTray");
            }

            Parameter lengthParam = element.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);

            if (lengthParam == null)
            {
                // A missing length parameter counts as invalid with length 0, so such a tray is
                // still listed in the report.
                return (false, 0);
            }

            // The length is converted from feet to millimetres and rounded to a whole millimetre,
            // and the bounds are inclusive: with bounds of 100 and 2000, 99.6 mm rounds to 100 and
            // passes, while 2000.6 mm rounds to 2001 and fails.
            var length = Math.Round(lengthParam.AsDouble().ToMillimeters());

            if (length > AppConfig.MaxStraightLength || length < AppConfig.MinStraightLength)
            {
                return (false, length);
            }

            return (true, length);
        }
    }
}
