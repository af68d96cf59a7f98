using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
///     provides extension methods for the <see cref="GeometryElement" /> class.
/// </summary>
public static class GeometryExtensions
{
    /// <summary>
    ///     Retrieves all solids in the geometry.
    /// </summary>
    /// <returns>An enumerable of all solids in the geometry.</returns>
    public static IEnumerable<Solid> GetSolids(this GeometryElement geometry)
    {
        if (geometry == null)
        {
            throw new ArgumentNullException(nameof(geometry));
        }

        // Only the first geometry object is inspected, and only when it is a GeometryInstance;
        // anything else yields no solids.
        if (geometry.FirstOrDefault() is not GeometryInstance gInst)
        {
            yield break;
        }

        // Instance geometry is returned in model coordinates.
        var gInstList = gInst.GetInstanceGeometry();

        foreach (var obj in gInstList)
        {
            if (obj is Solid solid)
            {
                yield return solid;
            }
        }
    }
}
