using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Extensions;

public static class UIDocumentExtensions
{
    /// <summary>
    /// The elements currently selected in the document, in selection order; ids that no longer
    /// resolve are left out.
    /// </summary>
    public static List<Element> GetSelectedElements(this UIDocument uiDoc)
    {
        return uiDoc.Selection.GetElementIds()
            .Select(id => uiDoc.Document.GetElement(id))
            .Where(e => e != null)
            .ToList();
    }
}
