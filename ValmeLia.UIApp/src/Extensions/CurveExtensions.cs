using Autodesk.Revit.DB;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Extensions;

public static class CurveExtensions
{
    /// <summary>
    /// Visualize a curve
    /// </summary>
    /// <param name="curve">Curve to be visualized</param>
    /// <param name="doc">Document where the curve is to be visualized</param>
    /// <exception cref="ArgumentNullException"></exception>
    public static DirectShape Visualize(this Curve curve, Document doc)
    {
        if (curve == null) throw new ArgumentNullException(nameof(curve), "The curve cannot be null.");
        if (doc == null) throw new ArgumentNullException(nameof(doc), "The document cannot be null.");

        return doc.CreateDirectShape(
            new List<GeometryObject> { curve }, 
            BuiltInCategory.OST_GenericModel
            );
    }

    /// <summary>
    /// <p>Gets a point on a curve based on a ratio of its endpoints </p>
    /// <p>Note: This methods only works with curve having only 2 endpoints</p>
    /// </summary>
    /// <param name="curve">The curve object</param>
    /// <param name="ratio">The ratio (0.0 to 1.0) along the curve</param>
    /// <returns>The point on the curve</returns>
    public static XYZ GetPointOnCurve(this Curve curve, double ratio)
    {
        if (curve == null)  throw new ArgumentNullException(nameof(curve));

        var point0 = curve.GetEndPoint(0);
        var point1 = curve.GetEndPoint(1);

        var x = point0.X + (point1.X - point0.X) * ratio;
        var y = point0.Y + (point1.Y - point0.Y) * ratio;
        var z = point0.Z + (point1.Z - point0.Z) * ratio;

        var pointOnCurve = new XYZ(x, y, z);

        return pointOnCurve;
    }

    /// <summary>
    /// Checks if a point is located on a given curve.
    /// </summary>
    /// <param name="curve">The curve to be checked.</param>
    /// <param name="point">The point to be checked.</param>
    /// <returns>True if the point is on the curve; otherwise, false.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the curve or the point is null.</exception>
    public static bool IsPointOnCurve(this Curve curve, XYZ point)
    {
        if(curve == null) throw new ArgumentNullException(nameof(curve));
        if (point == null) throw new ArgumentNullException(nameof(point));

        // Curve.Distance is the shortest distance to the curve, so a point counts as on the curve
        // within the IsAlmostEqual tolerance.
        return curve.Distance(point).IsAlmostEqual(0);
    }
}
