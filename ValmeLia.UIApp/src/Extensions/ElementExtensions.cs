/*
 * Extension methods that read and change Revit elements, mostly cable trays and cable tray
 * fittings, through their connectors and parameters. GetConnectorManager is the shared entry
 * point: CollectConnectors, GetConnectedConnectors and both reconnection helpers reach connectors
 * through it. CollectConnectors in turn feeds the orientation, end point, location and length
 * queries. Lengths given in millimetres are turned into Revit internal units with FromMillimeters
 * before they are compared or written. The name helpers look up an element's type in its own
 * document, and GetFamilyAndTypeName joins two of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.Core.Models;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
///     provides extension methods for the <see cref="Element" /> class.
/// </summary>
public static class ElementExtensions
{
    /// <summary>
    ///     determines the orientation (Horizontal / Vertical / Undefined) of a straight element,
    ///     such as a cable tray.
    /// </summary>
    /// <param name="straight">the element to evaluate.</param>
    /// <returns>the orientation of the element.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static Orientation GetStraightOrientation(this Element straight)
    {
        if (straight == null)
        {
            throw new ArgumentNullException(nameof(straight));
        }

        // Only cable trays and cable tray fittings are measured; any other category falls through
        // to Undefined at the end.
        var category = straight.Category;

        if (category.Id.AreEquals(BuiltInCategory.OST_CableTray) ||
            category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting))
        {
            // Only End connectors are collected, so an element with more or fewer than two of them
            // is reported as Undefined.
            var connectors = straight.CollectConnectors();

            if (connectors.Size != 2)
            {
                return Orientation.Undefined;
            }

            Connector? connector0 = null;
            Connector? connector1 = null;
            XYZ?       pt0        = null;
            XYZ?       pt1        = null;

            // Cable trays are read through connectors 0 and 1, while fittings are read through the
            // pair numbered 1 and 2.
            if (category.Id.AreEquals(BuiltInCategory.OST_CableTray))
            {
                connector0 = connectors.GetConnector(0);
                connector1 = connectors.GetConnector(1);
                pt0        = connector0.Origin;
                pt1        = connector1.Origin;
            }
            else if (category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting))
            {
                connector0 = connectors.GetConnector(1);
                connector1 = connectors.GetConnector(2);
                pt0        = connector0.Origin;
                pt1        = connector1.Origin;
            }

            // Stays Undefined when neither branch assigned the two points.
            if (pt0 == null || pt1 == null)
            {
                return Orientation.Undefined;
            }

            // The two connectors must face in opposite directions, as at the two ends of a
            // straight run; any other relation gives Undefined.
            if (connector0.CoordinateSystem.BasisZ.RelationToVector(connector1.CoordinateSystem.BasisZ) !=
                VectorRelation.Opposite)
            {
                return Orientation.Undefined;
            }

            // 5 mm is converted to internal units, feet, about 0.0164; ends at Z 10.000 and 10.010
            // differ by 0.01 and count as Horizontal, while 10.000 and 10.100 count as Vertical.
            if (Math.Abs(pt0.Z - pt1.Z) <= 5d.FromMillimeters())
            {
                return Orientation.Horizontal;
            }
            else
            {
                return Orientation.Vertical;
            }
        }

        return Orientation.Undefined;
    }

    /// <summary>
    ///     collects the connectors of a specified element. Filter by <see cref="ConnectorType" />.
    /// </summary>
    /// <returns>connector set.</returns>
    public static ConnectorSet CollectConnectors(
        this Element element,
        ConnectorType connectorTypeFilter = ConnectorType.End)
    {
        // Builds a new set holding only connectors whose ConnectorType equals the filter, End by
        // default.
        var returnValues = new ConnectorSet();

        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        var connectorManager = element.GetConnectorManager();

        // Elements without a connector manager, that is anything other than a CableTray or
        // FamilyInstance, give an empty set instead of an error.
        if (connectorManager == null)
        {
            return new ConnectorSet();
        }

        var enumerator = connectorManager.Connectors.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var connector = enumerator.Current as Connector;

            if (connector!.ConnectorType != connectorTypeFilter)
            {
                continue;
            }

            returnValues.Insert(connector);
        }

        return returnValues;
    }

    /// <returns>The connector manager of the element or null.</returns>
    public static ConnectorManager? GetConnectorManager(this Element element)
    {
        // A CableTray exposes its manager directly and a FamilyInstance through its MEPModel;
        // every other element leaves the result null, which callers check for.
        ConnectorManager? connectorManager = null;

        if (element is CableTray)
        {
            connectorManager = (element as CableTray)!.ConnectorManager;
        }
        else if (element is FamilyInstance)
        {
            connectorManager = (element as FamilyInstance)!.MEPModel.ConnectorManager;
        }

        return connectorManager;
    }

    /// <summary>
    ///     Gets the connected Connector of a specified element.
    /// </summary>
    /// <param name="element">element.</param>
    /// <param name="connector0">The connector with id 0.</param>
    /// <param name="connector1">The connector with id 1.</param>
    public static void GetConnectedConnectors(
        this Element element,
        out Connector? connector0,
        out Connector? connector1)
    {
        // Both outputs start as null and stay null when no connector carries the matching Id.
        connector0 = null;
        connector1 = null;

        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        var cm = element.GetConnectorManager();

        // Each connector with Id 0 or 1 is passed to GetConnectedConnector and its result becomes
        // the matching output; connectors with other Ids are ignored.
        foreach (Connector connector in cm!.Connectors)
        {
            if (connector.Id == 0)
            {
                connector0 = connector.GetConnectedConnector();
            }

            if (connector.Id == 1)
            {
                connector1 = connector.GetConnectedConnector();
            }
        }
    }

    /// <param name="element">element.</param>
    /// <param name="connectorsType">The connector type of the connectors to collect.</param>
    /// <param name="connectorTypeFilter"> Only connectors of the specified <see cref="ConnectorType"></see>.</param>
    /// <returns>list of Connector's of the specified connectorsType.</returns>
    public static IEnumerable<Connector> GetConnectors(
        this Element element,
        ConnectorsType connectorsType = ConnectorsType.Undefined,
        ConnectorType connectorTypeFilter = ConnectorType.End)
    {
        // Because the method yields its results, this check and everything below run only when the
        // caller starts enumerating, not at the call itself.
        if (!Services.ValidationService.IsValidCategory(element))
        {
            throw new ArgumentException("The element is not a valid category for getting connectors.", nameof(element));
        }

        ConnectorSet connectors = null!;

        // Trays and fittings reach their connectors through different objects: a CableTray
        // directly, a FamilyInstance through its MEPModel.
        if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
        {
            connectors = (element as CableTray)!.ConnectorManager.Connectors;
        }
        else if (element.Category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting))
        {
            connectors = (element as FamilyInstance)!.MEPModel.ConnectorManager.Connectors;
        }

        var enumerator = connectors.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var connector = enumerator.Current as Connector;

            if (connector!.ConnectorType != connectorTypeFilter)
            {
                continue;
            }

            // Connectors that pass the type filter are chosen by state: All yields each one,
            // Connected only attached ones, Open only unattached ones. The default Undefined
            // matches no case, so it yields nothing.
            switch (connectorsType)
            {
                case ConnectorsType.All:
                    yield return connector;

                    break;
                case ConnectorsType.Connected:
                    if (!connector.IsConnected)
                    {
                        continue;
                    }

                    yield return connector;

                    break;
                case ConnectorsType.Open:
                    if (!connector.IsConnected)
                    {
                        yield return connector;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Connects the given connector to the first connector of this element that passes all three
    /// tests. It must lie within tolerance millimetres, not already be connected to it, and belong
    /// to a different element. Returns false when none qualifies, the connector is no longer valid,
    /// or the element has no connector manager.
    /// </summary>
    public static bool TryReconnecting(
        this Element element,
        Connector? connector,
        double tolerance = 0.1,
        IEnumerable<int>? ignoredConnectors = null)
    {
        if (connector == null)
        {
            throw new ArgumentNullException(nameof(connector));
        }

        if (!connector.IsValidObject)
        {
            return false;
        }

        var connectorManager = element.GetConnectorManager();

        if (connectorManager == null)
        {
            return false;
        }

        foreach (Connector point in connectorManager.Connectors)
        {
            // Ignored Ids refer to connectors of this element.
            if (ignoredConnectors != null && ignoredConnectors.Contains(point.Id))
            {
                continue;
            }

            // The default tolerance of 0.1 mm is converted to internal units before the
            // coordinates are compared.
            var toleranceFilter = point.Origin.IsAlmostEqualTo(
                connector.Origin,
                tolerance.FromMillimeters());

            var connectFilter = !point.IsConnectedTo(connector);

            // Skipping connectors with the same owner keeps an element from being joined to
            // itself.
            var ownerFilter = point.Owner.Id != connector.Owner.Id;

            if (toleranceFilter && connectFilter && ownerFilter)
            {
                // Only one connection is made per call; the remaining candidates are not examined.
                connector.ConnectTo(point);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares every connector of this element with every connector of connectedElement under the
    /// same three tests, connects the first matching pair and returns true. Returns false when
    /// either element has no connector manager or no pair matches.
    /// </summary>
    public static bool TryReconnecting(
        this Element element,
        Element? connectedElement,
        double tolerance = 0.1,
        IEnumerable<int>? ignoredConnectors = null)
    {
        var connectorManager          = element.GetConnectorManager();
        var connectorManagerToConnect = connectedElement.GetConnectorManager();

        if (connectorManager == null || connectorManagerToConnect == null)
        {
            return false;
        }

        foreach (Connector point in connectorManager?.Connectors!)
        {
            // Ignored Ids apply only to this element's connectors, not to those of
            // connectedElement.
            if (ignoredConnectors != null && ignoredConnectors.Contains(point.Id))
            {
                continue;
            }

            foreach (Connector connector in connectorManagerToConnect?.Connectors!)
            {
                var toleranceFilter =
                    point.Origin.IsAlmostEqualTo(connector.Origin, tolerance.FromMillimeters());

                var connectFilter = !point.IsConnectedTo(connector);

                var ownerFilter = point.Owner.Id != connector.Owner.Id;

                if (toleranceFilter && connectFilter && ownerFilter)
                {
                    connector.ConnectTo(point);

                    return true;
                }
            }
        }

        return false;
    }

    /// <param name="element">element.</param>
    /// <param name="endId">The end id of the Cable Tray to collect.</param>
    /// <returns>XYZ of the specified endId.</returns>
    public static XYZ GetCableTrayEndFromConnector(this Element element, int endId)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (!element.Category.Id.AreEquals(BuiltInCategory.OST_CableTray))
        {
            throw new ArgumentException("Element is not of category Cable Tray.", nameof(element));
        }

        // Only End connectors are considered, and endId is handed to GetConnector on that set.
        var connectors = element.CollectConnectors();

        return connectors.GetConnector(endId).Origin;
    }

    /// <param name="fitting">Element fitting.</param>
    public static (double FittingHeight, double FittingWidth)? GetCableTrayFittingDimensions(
        this Element fitting)
    {
        if (fitting == null)
        {
            throw new ArgumentNullException(nameof(fitting));
        }

        // Fitting sizes are read by parameter name, so a fitting family lacking either named
        // parameter gives null rather than a partial result.
        var heightParam = fitting.LookupParameter("Cable Tray Height");
        var widthParam  = fitting.LookupParameter("Cable Tray Width");

        if (heightParam == null || widthParam == null)
        {
            return null;
        }

        // Values come back in Revit internal units, not millimetres, unlike the millimetre inputs
        // of the update methods below.
        return (heightParam.AsDouble(), widthParam.AsDouble());
    }

    /// <summary>
    ///     Update the dimensions of fittings
    /// </summary>
    /// <param name="fitting">elements.</param>
    /// <param name="definition">definition.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void CableTrayFittingUpdateDimensions(
        this Element fitting,
        TypeDefinition definition)
    {
        if (fitting == null)
        {
            throw new ArgumentNullException(nameof(fitting));
        }

        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        var cableHeightParam = fitting.LookupParameter("Cable Tray Height");
        var cableWidthParam  = fitting.LookupParameter("Cable Tray Width");

        // Missing or read-only parameters are skipped without error, so a call may change one
        // dimension, both or neither.
        if (cableHeightParam != null && !cableHeightParam.IsReadOnly)
        {
            // Height and Width are taken as millimetres; 100, for example, becomes about 0.328
            // feet before it is written.
            cableHeightParam.Set(((double)definition.Height).FromMillimeters());
        }

        if (cableWidthParam != null && !cableWidthParam.IsReadOnly)
        {
            cableWidthParam.Set(((double)definition.Width).FromMillimeters());
        }
    }

    public static void CableTrayUpdateDimensions(
        this Element cableTray,
        TypeDefinition definition)
    {
        if (cableTray == null)
        {
            throw new ArgumentNullException(nameof(cableTray));
        }

        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        // Delegates to the millimetre overload, which writes the built-in cable tray parameters
        // rather than the named ones used for fittings.
        CableTrayUpdateDimensions(cableTray, definition.Height, definition.Width);
    }

    public static void CableTrayUpdateDimensions(
        this Element cableTray,
        double height,
        double width)
    {
        if (cableTray == null)
        {
            throw new ArgumentNullException(nameof(cableTray));
        }

        var cableHeightParam = cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM);
        var cableWidthParam  = cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM);

        // Both values are millimetres; as with fittings, an absent or read-only parameter is left
        // unchanged.
        if (cableHeightParam != null && !cableHeightParam.IsReadOnly)
        {
            cableHeightParam.Set(height.FromMillimeters());
        }

        if (cableWidthParam != null && !cableWidthParam.IsReadOnly)
        {
            cableWidthParam.Set(width.FromMillimeters());
        }
    }

    /// <summary>
    ///     Determines whether element is valid or not
    /// </summary>
    public static bool IsValid(this Element element)
    {
        // An element counts as valid only when it is non-null, still valid according to
        // IsValidObject and has a real Id. Each failing test returns false instead of throwing.
        if (element == null)
        {
            return false;
        }

        if (!element.IsValidObject)
        {
            return false;
        }

        if (element.Id == ElementId.InvalidElementId)
        {
            return false;
        }

        return true;
    }

    public static string GetTypeFamilyName(this Element element)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // Meant for type elements: a FamilyInstance is rejected with an exception, and any other
        // element that is not an ElementType gives an empty string.
        if (element is FamilyInstance)
        {
            throw new ArgumentException(nameof(element));
        }

        var elementType = element as ElementType;

        return elementType == null ? string.Empty : elementType.FamilyName;
    }

    public static string GetTypeName(this Element element)
    {
        var document = element.Document;

        // An invalid document or an element without a type gives an empty string instead of a
        // name.
        if (!document.IsValidObject)
        {
            return string.Empty;
        }

        var elementTypeId = element.GetTypeId();

        if (elementTypeId == ElementId.InvalidElementId)
        {
            return string.Empty;
        }

        return document.GetElement(elementTypeId).Cast<ElementType>().Name;
    }

    public static string GetFamilyName(this Element element)
    {
        var document = element.Document;

        // Same lookup as GetTypeName, but it returns the type's FamilyName.
        if (!document.IsValidObject)
        {
            return string.Empty;
        }

        var elementTypeId = element.GetTypeId();

        if (elementTypeId == ElementId.InvalidElementId)
        {
            return string.Empty;
        }

        return document.GetElement(elementTypeId).Cast<ElementType>().FamilyName;
    }

    public static XYZ? GetLocation(this Element element)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // The location comes from End connectors only, so an element with none throws rather than
        // returning null.
        var connectors = element.CollectConnectors().ToList();

        if (connectors == null || !connectors.Any())
        {
            throw new InvalidOperationException("element has no connectors.");
        }

        // A single connector gives its own origin.
        if (connectors.Count == 1)
        {
            return connectors[0].Origin;
        }

        if (connectors.Count >= 2)
        {
            var c1 = connectors.First();
            var c2 = connectors.Last();

            // Coincident first and last origins are returned directly, since Line.CreateBound
            // rejects points that are too close together.
            if (c1.Origin.IsAlmostEqualTo(c2.Origin))
            {
                return c1.Origin;
            }

            // Otherwise the point at ratio 0.5 on the line between the first and last connector is
            // returned; any connectors in between are ignored.
            var line = Line.CreateBound(c1.Origin, c2.Origin);

            return line.GetPointOnCurve(0.5);
        }

        return null;
    }

    public static double GetLength(this Element element)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        var connectors = element.CollectConnectors().ToList();

        if (connectors == null || !connectors.Any())
        {
            throw new InvalidOperationException("element has no connectors.");
        }

        // One connector gives length 0.
        if (connectors.Count == 1)
        {
            return 0;
        }

        if (connectors.Count >= 2)
        {
            var c1 = connectors.First();
            var c2 = connectors.Last();

            // Straight-line distance between the first and last End connector origins in internal
            // units; origins (0,0,0) and (3,4,0) give 5.
            return c1.Origin.DistanceTo(c2.Origin);
        }

        return 0;
    }

    public static string GetFamilyAndTypeName(this Element element)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // Joins the two lookups with a colon separator, so an element without a type yields only
        // the separator with its spaces.
        return element.GetFamilyName() + " : " + element.GetTypeName();
    }
}
