/*
 * Selection filter that admits elements passing the stored validator and, when a reference
 * validator is supplied, also checks each reference.
 */
using Autodesk.Revit.DB;
using System;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;
public class ElementSelectionFilter : BaseSelectionFilter
{
    private readonly Func<Reference, bool> _validateReference;

    public ElementSelectionFilter(Func<Element, bool> validateElement) : base(validateElement) { }

    public ElementSelectionFilter(Func<Element, bool> validateElement, Func<Reference, bool> validateReference) : base(validateElement)
    {
        _validateReference = validateReference;
    }

    public override bool AllowElement(Element elem)
    {
        return ValidateElement(elem);
    }

    /// <summary>
    /// With the single-argument constructor there is no reference check, so every reference passes
    /// and only AllowElement limits the pick.
    /// </summary>
    public override bool AllowReference(Reference reference, XYZ position)
    {
        // Assume all references from allowed elements are valid unless specifically filtered out
        return _validateReference == null || _validateReference(reference);
    }
}
