/*
 * Picks points on host or linked elements and resolves each reference to its element, reading
 * linked ones from the link document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;

public class BothDocumentOption : IPickElementsOption
{
    public List<Element> PickElement(UIDocument uiDocument, Func<Element, bool> validateElements)
    {
        var doc = uiDocument.Document;
        var references = uiDocument.Selection.PickObjects(ObjectType.PointOnElement, SelectionFilterFactory.CreateLinkableSelectionFilter(doc, validateElements));
        var list = new List<Element>();

        foreach (var reference in references)
        {
            // When ElementId names a RevitLinkInstance, the reference hits a linked element, so
            // LinkedElementId is resolved in that link's document instead of the host.
            var link = doc.GetElement(reference.ElementId) as RevitLinkInstance;
            if (link != null)
            {
                var elem = link.GetLinkDocument().GetElement(reference.LinkedElementId);
                list.Add(elem);
            }
            else
            {
                list.Add(doc.GetElement(reference.ElementId));
            }
        }

        return list;
    }
}
