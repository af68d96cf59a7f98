using Autodesk.Revit.DB;
using Nice3point.Revit.Extensions;
using System;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
/// Provides extension methods for XYZ points and vectors.
/// </summary>
public static partial class XYZExtensions
{
    /// <summary>
    /// Visualizes a point in the document as a new <see cref="DirectShape"/>.
    /// </summary>
    /// <param name="point">The XYZ point to visualize.</param>
    /// <param name="doc">The document within which the point will be visualized.</param>
    public static void Visualize(this XYZ point, Document doc)
    {
        // Adds a point DirectShape to doc, so an open transaction is required.
        doc.CreateDirectShape([Point.Create(point)]);
    }

    /// <summary>
    /// Visualizes an XYZ vector as a line.
    /// </summary>
    /// <param name="vector">The XYZ vector to visualize.</param>
    /// <param name="origin">Optional origin point of the line. If null, defaults to XYZ.Zero.</param>
    /// <param name="length">Optional parameter specifying the length of the line. If not provided, the length of the vector will be used.</param>
    /// <returns>A Curve object representing the visualized vector.</returns>
    public static Curve VisualizeAsLine(this XYZ vector, XYZ origin = null, double? length = null)
    {
        // Returns a transient Curve only. Nothing is added to the document here, unlike Visualize.
        origin ??= XYZ.Zero; // If origin is null, default to XYZ.Zero
        // When length is omitted, the vector's own length is used. For vector (3,4,0) that is 5.
        length ??= vector.GetLength();
        return Line.CreateBound(origin, MoveAlongVector(origin, vector.Normalize(), (double)length));
    }

    /// <summary>
    /// Gets the normalized vector from a curve assuming it is a line.
    /// </summary>
    /// <param name="curve">The curve object from which to extract the direction vector.</param>
    /// <returns>A normalized XYZ vector representing the direction of the curve.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the curve parameter is null.</exception>
    public static XYZ ToNormalizedVector(this Curve curve)
    {
        if (curve == null)
        {
            throw new ArgumentNullException(nameof(curve));
        }

        // Obtain end points of the curve to form a vector
        var start = curve.GetEndPoint(0);
        // Only the end points are used, so for an arc this is the chord direction, not the
        // tangent.
        var end = curve.GetEndPoint(1);

        // Subtract start point from end point to get the direction vector, and then normalize it
        return (end - start).Normalize();
    }

    /// <summary>
    /// Calculates the vector from the origin point to the target point.
    /// </summary>
    /// <param name="fromPoint">The origin point (vector's base).</param>
    /// <param name="toPoint">The target point (vector's tip).</param>
    /// <returns>A vector pointing from the origin point to the target point.</returns>
    /// <exception cref="ArgumentException">Thrown when the starting and ending points are the same.</exception>
    /// <exception cref="ArgumentNullException">Thrown when either point is null.</exception>
    public static XYZ ToVector(this XYZ fromPoint, XYZ toPoint)
    {
        // The result is not normalized and its length equals the distance between the points. From
        // (1,1,0) to (4,5,0) it gives (3,4,0), length 5.
        if (fromPoint == null)
        {
            throw new ArgumentNullException(nameof(fromPoint), "Starting point cannot be null.");
        }

        if (toPoint == null)
        {
            throw new ArgumentNullException(nameof(toPoint), "Ending point cannot be null.");
        }

        // Checks if the points are identical to prevent zero-length vector creation
        if (fromPoint.Equals(toPoint))
        {
            throw new ArgumentException("Starting and ending points cannot be the same.");
        }

        // The vector from &#96;fromPoint&#96; to &#96;toPoint&#96; is calculated by subtracting &#96;fromPoint&#96; from &#96;toPoint&#96;
        return toPoint - fromPoint;
    }

    /// <summary>
    /// Calculates a normalized (unit length) vector from the origin point to the target point.
    /// </summary>
    /// <param name="fromPoint">The origin point (vector's base).</param>
    /// <param name="toPoint">The target point (vector's tip).</param>
    /// <returns>A normalized vector pointing from the origin point to the target point.</returns>
    /// <exception cref="ArgumentException">Thrown when the starting and ending points are the same to avoid division by zero.</exception>
    /// <exception cref="ArgumentNullException">Thrown when either point is null.</exception>
    public static XYZ ToNormalizedVector(this XYZ fromPoint, XYZ toPoint)
    {
        if (fromPoint == null)
        {
            throw new ArgumentNullException(nameof(fromPoint), "Starting point cannot be null.");
        }

        if (toPoint == null)
        {
            throw new ArgumentNullException(nameof(toPoint), "Ending point cannot be null.");
        }

        // Checks if the points are identical to prevent zero-length vector and division by zero
        if (fromPoint.Equals(toPoint))
        {
            throw new ArgumentException("Starting and ending points cannot be the same.");
        }

        // The vector from &#96;fromPoint&#96; to &#96;toPoint&#96; is calculated by subtracting &#96;fromPoint&#96; from &#96;toPoint&#96;, then normalized
        var vector = toPoint - fromPoint;
        // For the points (1,1,0) and (4,5,0) this gives (0.6,0.8,0).
        return vector.Normalize();
    }

    /// <summary>
    /// Calculates the scalar projection of the vector between two points onto a specified vector, resulting in a distance.
    /// </summary>
    /// <param name="fromPoint">The origin point (vector's base) from which to start the vector.</param>
    /// <param name="toPoint">The target point (vector's tip) to which to end the vector.</param>
    /// <param name="vectorToMeasureBy">The vector onto which the point-to-point vector will be projected to measure the distance.</param>
    /// <returns>The scalar projection (measured distance) of the point-to-point vector onto &#96;vectorToMeasureBy&#96;.</returns>
    /// <exception cref="ArgumentException">Thrown when the starting and ending points are the same.</exception>
    /// <exception cref="ArgumentNullException">Thrown when any of the input points or vector is null.</exception>
    public static double DistanceToAlongVector(this XYZ fromPoint, XYZ toPoint, XYZ vectorToMeasureBy)
    {
        // Result is never negative because Math.Abs drops the direction. It is scaled by the
        // length of vectorToMeasureBy, so pass a unit vector to get a distance. From (0,0,0) to
        // (3,4,0), measuring along (1,0,0) or (-1,0,0) gives 3, and along (2,0,0) gives 6.
        if (fromPoint == null || toPoint == null || vectorToMeasureBy == null)
        {
            throw new ArgumentNullException("Input points or vector cannot be null.");
        }

        // Validate the points are not the same to prevent undefined vector direction
        if (fromPoint.Equals(toPoint))
        {
            throw new ArgumentException("Starting and ending points cannot be the same.");
        }

        // Compute the actual vector between the points and calculate its scalar projection (dot product)
        var pointVector = fromPoint.ToVector(toPoint);
        return Math.Abs(pointVector.DotProduct(vectorToMeasureBy));
    }

    /// <summary>
    /// Determines the relationship of one vector to another, identifying if they are in the same direction,
    /// opposite direction, perpendicular, or neither based on their dot product.
    /// </summary>
    /// <param name="vector">The primary vector being compared.</param>
    /// <param name="vectorToCompare">The vector to compare with the primary vector.</param>
    /// <returns>A <see cref="VectorRelation"/> enum value indicating the relation between the two vectors.</returns>
    /// <exception cref="ArgumentNullException">Thrown when either vector parameter is null.</exception>
    public static VectorRelation RelationToVector(this XYZ vector, XYZ vectorToCompare)
    {
        // The ±1 checks compare the raw dot product, so both vectors are expected to be unit
        // length. With (2,0,0) and (1,0,0) the dot product is 2, which gives Positive rather than
        // Equals.
        if (vector == null)
        {
            throw new ArgumentNullException(nameof(vector));
        }

        if (vectorToCompare == null)
        {
            throw new ArgumentNullException(nameof(vectorToCompare));
        }

        // Calculate the dot product of the two vectors
        double dotProduct = vector.DotProduct(vectorToCompare);

        // Compare the dot product to determine the relationship
        if (dotProduct.IsAlmostEqual(1.0))
        {
            // Order matters: the near-±1 and near-0 cases are tested first, so Positive and
            // Negative cover only the values in between.
            return VectorRelation.Equals;   // Dot product is 1, vectors are equal
        }
        else if (dotProduct.IsAlmostEqual(-1.0))
        {
            return VectorRelation.Opposite; // Dot product is -1, vectors are opposite
        }
        else if (dotProduct.IsAlmostEqual(0.0))
        {
            return VectorRelation.Parpendicular; // Dot product is 0, vectors are perpendicular
        }
        else if (dotProduct > 0 && !dotProduct.IsAlmostEqual(1.0))
        {
            return VectorRelation.Positive; // Dot product is positive, vectors are in the same direction
        }
        else if (dotProduct < 0 && !dotProduct.IsAlmostEqual(-1.0))
        {
            return VectorRelation.Negative;
        }
        // Every dot product that is not NaN is caught by a branch above, so only NaN reaches this
        // line.
        return VectorRelation.Undefined;
    }

    /// <summary>
    /// Determines the quadrant in which the given vector lies within the Cartesian coordinate system.
    /// </summary>
    /// <param name="vector">The XYZ vector to evaluate for quadrant placement.</param>
    /// <returns>An integer representing the quadrant (1 to 4) or 0 if the vector is on an axis.</returns>
    public static int GetQuadrant(this XYZ vector)
    {
        // Z is ignored and the comparisons are strict with no tolerance. (1,-2,5) gives 4. Any
        // vector with X or Y equal to zero gives 0, including a vertical one.
        if (vector.X > 0 && vector.Y > 0) // Quadrant I
        {
            return 1;
        }
        else if (vector.X < 0 && vector.Y > 0) // Quadrant II
        {
            return 2;
        }
        else if (vector.X < 0 && vector.Y < 0) // Quadrant III
        {
            return 3;
        }
        else if (vector.X > 0 && vector.Y < 0) // Quadrant IV
        {
            return 4;
        }

        return 0; // On an axis
    }
}
