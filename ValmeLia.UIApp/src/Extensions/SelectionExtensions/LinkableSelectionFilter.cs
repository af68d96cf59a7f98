/*
 * Selection filter that judges picks by reference rather than by element, so host and linked
 * elements both go through one validator.
 */
using Autodesk.Revit.DB;
using System;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;

public class LinkableSelectionFilter : BaseSelectionFilter
{
    private readonly Document _doc;

    public LinkableSelectionFilter(Document doc, Func<Element, bool> validateElement) : base(validateElement) { _doc = doc; }

    /// <summary>
    /// Every element passes because for linked picks Revit hands over the link instance; the real
    /// test happens in AllowReference.
    /// </summary>
    public override bool AllowElement(Element elem)
    {
        return true;
    }

    public override bool AllowReference(Reference reference, XYZ position)
    {
        var link = _doc.GetElement(reference.ElementId) as RevitLinkInstance;
        if (link == null)
        {
            return ValidateElement(_doc.GetElement(reference.ElementId));
        }

        var elem = link.GetLinkDocument().GetElement(reference.LinkedElementId);
        return ValidateElement(elem);
    }
}
