/*
 * Contract for prompting the user to pick an element or a reference, with optional prompt text.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ISelectionService
    {
        Element PickElement(UIDocument uiDoc, string message = null);
        Reference PickReference(UIDocument uiDoc, string message = null);
    }
}
