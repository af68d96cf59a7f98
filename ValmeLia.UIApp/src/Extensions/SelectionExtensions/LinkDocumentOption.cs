/*
 * Lets the user pick elements inside linked models and returns those linked elements, not the link
 * instances.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;

public class LinkDocumentOption : IPickElementsOption
{
    public List<Element> PickElement(UIDocument uiDocument, Func<Element, bool> validateElements)
    {
        var doc = uiDocument.Document;
        // Each reference's ElementId is read as a link instance, and its LinkedElementId is
        // resolved in that link's document.
        return uiDocument.Selection.PickObjects(ObjectType.LinkedElement, SelectionFilterFactory.CreateLinkableSelectionFilter(doc, validateElements))
            .Select(r => (doc.GetElement(r.ElementId) as RevitLinkInstance).GetLinkDocument().GetElement(r.LinkedElementId))
            .ToList();
    }
}
