using Autodesk.Revit.DB;
using ValmeLia.UIApp.Extensions.SelectionExtensions;
using System;

namespace ValmeLia.UIApp.Extensions;

/// <summary>
/// Provides factory methods for creating selection filters in Revit, which are used to filter the types of elements and references
/// that can be picked during a user interaction within the Revit application's user interface.
/// </summary>
public static class SelectionFilterFactory
{
    /// <summary>
    /// Creates an element selection filter that only allows selection of elements that satisfy the given validation delegate.
    /// </summary>
    /// <param name="validateElement">A function to validate whether an element should be selectable.</param>
    /// <returns>An ElementSelectionFilter that filters elements based on the provided validation function.</returns>
    public static ElementSelectionFilter CreateElementSelectionFilter(Func<Element, bool> validateElement)
    {
        // No reference predicate is given, so every reference on an accepted element is allowed.
        return new ElementSelectionFilter(validateElement);
    }

    /// <summary>
    /// Creates a selection filter that allows for the selection of elements, including those linked from another Revit document, as defined by the provided validation function.
    /// </summary>
    /// <param name="doc">The Document context in which the selection is performed.</param>
    /// <param name="validateElement">A function to validate whether an element (or linked element) should be selectable.</param>
    /// <returns>A LinkableSelectionFilter that filters elements based on the provided context and validation function, allowing for linked element selection.</returns>
    public static LinkableSelectionFilter CreateLinkableSelectionFilter(Document doc, Func<Element, bool> validateElement)
    {
        // The filter applies validateElement per reference, not per element. doc must be the
        // document the pick runs in, because reference ElementIds are resolved there to find link
        // instances.
        return new LinkableSelectionFilter(doc, validateElement);
    }
}
