using Autodesk.Revit.DB;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
/// Rotation and extension both change the document, so callers must have a Revit transaction open.
/// </summary>
public static class CableTrayExtensions
{
    /// <summary>
    /// <p>Updates cable tray rotation to make it connectible with a straight</p>
    /// <p>This method only works with the cable tray connector with connectorId = 0</p>
    /// </summary>
    /// <param name="cableTray">The cable tray element to be updated.</param>
    /// <param name="straight">The straight to extract X axis</param>
    /// <param name="connectorId">The ID of the connector to be used for the X axis</param>
    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    public static void UpdateRotation(this Element cableTray, Element straight, int connectorId = 0)
    {
        cableTray.CheckIsNotNullAndCableTrayCategory();

        if (straight == null) throw new ArgumentNullException(nameof(straight));

        // The tray is aligned with connector 1 of the fitting, whose X axis is reversed by this
        // call.
        var referenceVectorX = straight.ConstructReferenceVectorFromStraight();

        UpdateVerticalTrayRotation(cableTray, referenceVectorX, connectorId);
    }

    /// <summary>
    /// <p>Updates the rotation of a vertical cable tray based on a reference X axis.</p>
    /// <p>This method only works with the cable tray connector with connectorId = 0</p>
    /// </summary>
    /// <param name="cableTray">The cable tray element to be updated.</param>
    /// <param name="referenceVectorX">The reference X axis to align the cable tray with.</param>
    /// <param name="connectorId">The ID of the connector to be used for the rotation reference.</param>
    /// <returns>The signed angle in radians between the original cable tray connector X axis and the reference X axis.</returns>
    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    public static double UpdateVerticalTrayRotation(this Element cableTray, XYZ referenceVectorX, int connectorId = 0)
    {
        // Only connector 0 is accepted. Any other id throws before the element itself is checked.
        if(connectorId != 0) throw new ArgumentException("This method is optimized to work with cable tray Connector with id 1.");

        cableTray.CheckIsNotNullAndCableTrayCategory();
        if (referenceVectorX == null) throw new ArgumentNullException(nameof(referenceVectorX));

        var connectors = cableTray.CollectConnectors();
        var connectorWithId = connectors.GetConnector(connectorId);
        var originalXVector = connectorWithId.CoordinateSystem.BasisX;
        // AngleTo gives an unsigned angle from 0 to pi, so the direction of turn is settled below
        // from the tray axis.
        var angleToXVector = originalXVector.AngleTo(referenceVectorX);

        var needRotation = !angleToXVector.IsAlmostEqual(0);

        // Rotate cable tray only if not parallel
        if(needRotation)
        {
            var locationCurve = cableTray.Location as LocationCurve;
            // The tray turns about its own centreline, so its length and end points stay where
            // they are.
            var line = Line.CreateBound(locationCurve!.Curve.GetEndPoint(0), locationCurve!.Curve.GetEndPoint(1));

            // The turn is positive about the tray axis. A reference vector clockwise from the
            // original X axis flips it, so an angle of 90 degrees becomes -90 degrees.
            if(originalXVector.CrossProduct(referenceVectorX).DotProduct(line.Direction) < 0)
            {
                angleToXVector = -angleToXVector;
            }

            ElementTransformUtils.RotateElement(cableTray.Document, cableTray.Id, line, angleToXVector);
        }

        // This is the angle actually applied. When no turn was needed, it is the near-zero
        // unsigned angle.
        return angleToXVector;
    }

    /// <summary>
    /// Extends the cable tray to a specified point. 
    /// <p>The method assumes that path from closest connector to point is orthogonal</p> 
    /// </summary>
    /// <param name="cableTray">The cable tray element to be updated.</param>
    /// <param name="point">The target point to which the cable tray should be extended.</param>
    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="InvalidOperationException"/>
    /// <exception cref="ArgumentException"/>
    public static void Extend(this Element cableTray, XYZ point)
    {
        cableTray.CheckIsNotNullAndCableTrayCategory();

        if (cableTray.Location is not LocationCurve locationCurve) throw new InvalidOperationException("Cable tray does not have a valid location curve.");

        // If the curve cannot be extended toward the point, the tray is left as it is and nothing
        // is thrown.
        var canExtend = locationCurve.CanExtend(point);
        if(!canExtend) return;

        var sp = locationCurve.Curve.GetEndPoint(0);
        var ep = locationCurve.Curve.GetEndPoint(1);
        // Only the nearer end moves. A target already at that end needs no change.
        var closestCurvePoint = new List<XYZ>{sp, ep}.GetClosest(point);
        if(closestCurvePoint.IsAlmostEqualTo(point)) return;

        var distanceToClosestConnector = closestCurvePoint.DistanceTo(point);

        // A target lying on the curve is inside the tray, so the end moves inward. For example,
        // with the end at 10 and the point at 7, the step of 3 becomes -3.
        if(locationCurve.IsPointOnCurve(point))
        {
            distanceToClosestConnector = -distanceToClosestConnector;
        }

        var connector = cableTray.CollectConnectors().GetClosest(point);
        // The new end is measured from the connector origin along its Z axis. This only reaches
        // the point when the path is orthogonal to the end.
        var newPoint = connector.Origin.MoveAlongVector(connector.CoordinateSystem.BasisZ, distanceToClosestConnector);

        // Update the cable tray curve
        if (closestCurvePoint.DistanceTo(sp) < closestCurvePoint.DistanceTo(ep))
        {
            var line = Line.CreateBound(newPoint, ep);
            locationCurve.Curve = line;
        }
        else
        {
            var line = Line.CreateBound(sp, newPoint);
            locationCurve.Curve = line;
        }
    }

    /// <summary>
    /// Null throws ArgumentNullException, and any category other than cable tray throws
    /// ArgumentException.
    /// </summary>
    private static void CheckIsNotNullAndCableTrayCategory(this Element cableTray)
    {
        if (cableTray == null) throw new ArgumentNullException(nameof(cableTray));

        var categoryId = cableTray.Category.Id;
        if (!categoryId.AreEquals(BuiltInCategory.OST_CableTray))
            throw new ArgumentException("Element must be a cable tray");
    }
}
