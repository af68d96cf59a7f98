/*
 * Geometric helpers on location curves, most of which work only when the curve is a straight Line.
 * For any other curve they return null, false or an empty list, or throw in GetPointOnCurve. They
 * compute points along a line, move points along its direction, filter points lying on the curve,
 * and test whether a point is collinear with it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
///     provides extension methods for the <see cref="Location" /> class.
/// </summary>
public static class LocationExtensions
{
    public static XYZ? GetCurveSelectionPoint(this LocationCurve curve)
    {
        return curve.Curve.GetCurveSelectionPoint();
    }

    public static XYZ? GetCurveSelectionPoint(this Curve curve)
    {
        if (curve == null)
        {
            throw new ArgumentNullException(nameof(curve));
        }

        // A curve without a Reference gives null; otherwise the reference's GlobalPoint is
        // returned.
        if (curve.Reference == null)
        {
            return null;
        }

        return curve.Reference.GlobalPoint;
    }

    public static XYZ GetPointOnCurve(this LocationCurve curve, double ratio)
    {
        if (curve.Curve is not Line line)
        {
            // Only straight lines are accepted; any other curve throws ArgumentNullException.
            throw new ArgumentNullException(nameof(curve));
        }

        return line.GetPointOnCurve(ratio);
    }

    public static bool IsPointOnCurve(this LocationCurve locationCurve, XYZ point)
    {
        if (locationCurve == null)
        {
            throw new ArgumentNullException(nameof(locationCurve));
        }

        return locationCurve.Curve.IsPointOnCurve(point);
    }

    public static IEnumerable<XYZ> GetPointsOnCurve(
        this LocationCurve curve,
        IEnumerable<XYZ> points)
    {
        // Because the method is an iterator, these null checks run on first enumeration, not at
        // the call.
        if (curve == null)
        {
            throw new ArgumentNullException(nameof(curve));
        }

        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        foreach (XYZ point in points)
        {
            if (curve.IsPointOnCurve(point))
            {
                yield return point;
            }
        }
    }

    public static List<XYZ> GetCutPointsOnCurve(
        this LocationCurve curve,
        List<double> distances)
    {
        var pointsOnLine = new List<XYZ>();

        if (curve.Curve is not Line line)
        {
            return pointsOnLine;
        }

        XYZ start  = line.GetEndPoint(0);
        XYZ end    = line.GetEndPoint(1);
        var length = line.Length;
        double currentDistance = 0.0;

        // Distances are cumulative offsets from the start. On a 10 ft line, distances 2 and 3 give
        // t = 0.2 and 0.5, so points 2 and 5 ft from the start. A running total past the length
        // makes t exceed 1 and places the point beyond the end.
        foreach (var distance in distances)
        {
            // Calculate position of next cut point
            currentDistance += distance;
            double t = currentDistance / length;

            // Interpolate position between start and end
            double x = start.X + (end.X - start.X) * t;
            double y = start.Y + (end.Y - start.Y) * t;
            double z = start.Z + (end.Z - start.Z) * t;

            pointsOnLine.Add(new XYZ(x, y, z));
        }

        return pointsOnLine;
    }

    public static XYZ? TranslatePoint(this LocationCurve curve, XYZ point, double distance)
    {
        if (curve.Curve is not Line line)
        {
            return null;
        }

        var p1        = line.GetEndPoint(0);
        // The direction always runs from the line's start to its end, so a negative distance moves
        // the point back toward the start.
        var direction = (line.GetEndPoint(1) - p1).Normalize();
        return point + direction * distance;
    }

    /// <summary>
    ///     checks if the given point is towards the line extend
    /// </summary>
    /// <param name="curve">The curve</param>
    /// <param name="point">the given point</param>
    /// <returns>A boolean indicating if the given point is towards the line extend</returns>
    public static bool CanExtend(this LocationCurve curve, XYZ? point)
    {
        if (curve == null)
        {
            throw new ArgumentNullException(nameof(curve));
        }

        if (point == null)
        {
            throw new ArgumentNullException(nameof(point));
        }

        if (curve.Curve is not Line line)
        {
            return false;
        }

        XYZ p1        = line.GetEndPoint(0);
        XYZ p2        = line.GetEndPoint(1);
        var direction = (p2 - p1).Normalize();

        var distP1 = point.DistanceTo(p1);
        var distP2 = point.DistanceTo(p2);

        Line divide;

        // When the point is nearer p2 the test segment runs from p1 to the point, otherwise from
        // the point to p2. Either way it follows the line's direction only for a collinear point.
        // For a line from (0,0,0) to (10,0,0), (15,0,0) and (-5,0,0) give true and (5,3,0) gives
        // false.
        if (distP1 > distP2)
        {
            divide = Line.CreateBound(p1, point);
        }
        else
        {
            divide = Line.CreateBound(point, p2);
        }

        if ((divide.GetEndPoint(1) - divide.GetEndPoint(0)).Normalize().IsAlmostEqualTo(direction))
        {
            return true;
        }

        return false;
    }
}
