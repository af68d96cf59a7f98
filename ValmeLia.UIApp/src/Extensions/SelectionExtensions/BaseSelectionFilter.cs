/*
 * Abstract base for Revit selection filters that stores an element-validation delegate; each
 * subclass decides how AllowElement and AllowReference apply it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;
public abstract class BaseSelectionFilter : ISelectionFilter
{
    protected readonly Func<Element, bool> ValidateElement;

    protected BaseSelectionFilter(Func<Element, bool> validateElement)
    {
        ValidateElement = validateElement;
    }

    public abstract bool AllowElement(Element elem);
    public abstract bool AllowReference(Reference reference, XYZ position);
}
