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

        // Top-level solids are returned as they are, and a GeometryInstance yields the solids of
        // its instance geometry.
        foreach (var geometryObject in geometry)
        {
            if (geometryObject is Solid topLevelSolid)
            {
                yield return topLevelSolid;
            }

            if (geometryObject is not GeometryInstance gInst)
            {
                continue;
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
}
