using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

public static partial class XYZExtensions
{
    /// <summary>
    /// Moves the point by distance along the direction of vector; a negative distance moves it
    /// backwards. From (1,0,0) along (0,2,0) by 3 gives (1,3,0).
    /// </summary>
    public static XYZ MoveAlongVector(this XYZ point, XYZ vector, double distance)
    {
        return point.Add(vector.Normalize().Multiply(distance));
    }
}
