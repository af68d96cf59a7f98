/*
 * Lets the user pick whole elements in the active document, filtered by the given validator, and
 * maps each returned reference back to its element through the host document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions;

public class CurrentDocumentOption : IPickElementsOption
{
    public List<Element> PickElement(UIDocument uiDocument, Func<Element, bool> validateElements)
    {
        return uiDocument.Selection.PickObjects(ObjectType.Element, SelectionFilterFactory.CreateElementSelectionFilter(validateElements))
            .Select(r => uiDocument.Document.GetElement(r.ElementId))
            .ToList();
    }
}
