using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
///     provides extension methods for the <see cref="FilteredElementCollector" /> class.
/// </summary>
public static class FilteredElementCollectorExtensions
{
    /// <summary>
    ///     gets the intersecting elements of the selected element. The location of the element should be a point.
    /// </summary>
    /// <param name="collector">the filtered element collector.</param>
    /// <param name="targetElement">the element to search.</param>
    /// <returns>the intersecting elements.</returns>
    public static IEnumerable<Element> GetIntersectingElements(
        FilteredElementCollector collector,
        Element targetElement)
    {
        if (collector == null)
        {
            throw new ArgumentNullException(nameof(collector));
        }

        if (targetElement == null)
        {
            throw new ArgumentNullException(nameof(targetElement));
        }

        if (targetElement.Location is not LocationPoint location)
        {
            throw new InvalidOperationException("The targetElement does not have a LocationPoint.");
        }

        // Keeps elements whose bounding box contains the target's insertion point; elements whose
        // box misses that point are not returned.
        var pointFilter = new BoundingBoxContainsPointFilter(location.Point);

        // The target's own box normally contains its point, so it is removed by Id. Filtering is
        // deferred until the result is enumerated.
        return collector.WherePasses(pointFilter)
            .Where(e => e.Id != targetElement.Id);
    }
}
