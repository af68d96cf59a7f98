/*
 * Nearest-neighbour helpers over elements and points, plus a DistinctBy that keeps the first item
 * per key. An element's position is its LocationPoint or, for a LocationCurve, the point at ratio
 * 0.5 from LocationExtensions.GetPointOnCurve, which accepts only straight lines. The
 * element-target and sorting overloads first resolve a target point and then defer to the
 * element-to-point GetClosest. SortByClosest calls that method repeatedly to build its order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
///     provides extension methods for the <see cref="IEnumerable{T}" /> interface.
/// </summary>
public static class IEnumerableExtensions
{
    /// <summary>
    ///     Retrieves the closest element to a point.
    /// </summary>
    /// <param name="targetPoint">The target point to compare distances to.</param>
    /// <returns>The closest element from the collection.</returns>
    public static Element GetClosest(this IEnumerable<Element> elements, XYZ targetPoint)
    {
        if (elements == null)
        {
            throw new ArgumentNullException(nameof(elements), "The elements collection cannot be null.");
        }

        // Any() starts an enumeration, so the sequence is read twice; an empty one is rejected
        // before the loop.
        if (!elements.Any())
        {
            throw new ArgumentException("The elements collection cannot be empty.", nameof(elements));
        }

        Element? closestElement = null;

        double closestDistance = double.MaxValue;

        foreach (var element in elements)
        {
            XYZ? elementLocation = null;

            if (element.Location is LocationPoint locationPoint)
            {
                elementLocation = locationPoint.Point;
            }
            else if (element.Location is LocationCurve locationCurve)
            {
                elementLocation = locationCurve.GetPointOnCurve(0.5);
            }

            // A single element without a point or curve location aborts the whole search with an
            // exception.
            if (elementLocation == null)
            {
                throw new InvalidOperationException("The element does not have a valid location.");
            }

            double distance = targetPoint.DistanceTo(elementLocation);

            // The strict comparison keeps the earliest element when two lie at the same distance.
            if (distance < closestDistance)
            {
                closestElement  = element;
                closestDistance = distance;
            }
        }

        return closestElement;
    }

    /// <summary>
    ///     Retrieves the closest element to another element.
    /// </summary>
    public static Element? GetClosest(this IEnumerable<Element> elements, Element targetElement)
    {
        if (targetElement == null)
        {
            throw new ArgumentNullException("Targetted element value can't be null");
        }

        XYZ? targetPoint = null;

        if (targetElement.Location is LocationPoint)
        {
            targetPoint = (targetElement.Location as LocationPoint)?.Point;
        }
        else if (targetElement.Location is LocationCurve)
        {
            targetPoint = (targetElement.Location as LocationCurve)!.GetPointOnCurve(0.5);
        }

        // Unlike the point overload, a target without a point or curve location yields null rather
        // than an exception.
        if (targetPoint == null)
        {
            return null;
        }

        return elements.GetClosest(targetPoint);
    }

    public static IEnumerable<Element>? SortByClosest(
        this IEnumerable<Element> elements,
        Element targetElement)
    {
        // Only a LocationPoint target is used here; a null element or a curve-located one gives
        // null.
        var locationPoint = (targetElement?.Location as LocationPoint)?.Point;

        if (locationPoint == null)
        {
            return null;
        }

        return elements.SortByClosest(locationPoint);
    }

    public static XYZ? GetClosest(this IEnumerable<XYZ> points, XYZ targetPoint)
    {
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points), "The points collection cannot be null.");
        }

        if (targetPoint == null)
        {
            throw new ArgumentNullException(nameof(targetPoint), "The point cannot be null.");
        }

        // An empty collection returns null; ties keep the first point met, as with elements.
        XYZ?   closestPoint    = null;
        double closestDistance = double.MaxValue;

        foreach (var point in points)
        {
            double distance = targetPoint.DistanceTo(point);

            if (distance < closestDistance)
            {
                closestPoint    = point;
                closestDistance = distance;
            }
        }

        return closestPoint;
    }

    public static IEnumerable<Element> SortByClosest(
        this IEnumerable<Element> elements,
        XYZ locationPoint)
    {
        // Works on a copy, so the input is left unchanged. Each pass moves the nearest remaining
        // element into the result, giving ascending distance at quadratic cost. Elements at
        // distances 3, 1 and 2 come out in the order 1, 2, 3.
        var sortedElements = new List<Element>();
        var sourceElements = new List<Element>(elements);

        while (sourceElements.Count > 0)
        {
            var closestElement = sourceElements.GetClosest(locationPoint);

            if (closestElement != null)
            {
                sortedElements.Add(closestElement);
                sourceElements.Remove(closestElement);
            }
        }

        return sortedElements;
    }

    public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector)
    {
        // Keeps the first element for each key under the key type's default equality, and yields
        // lazily as the source is read.
        var seenKeys = new HashSet<TKey>();

        foreach (var element in source)
        {
            if (seenKeys.Add(keySelector(element)))
            {
                yield return element;
            }
        }
    }
}
