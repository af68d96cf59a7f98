using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace ValmeLia.UIApp.Revit.Filters
{
    /// <summary>
    /// Selection filter for cable management components
    /// </summary>
    public class CableManagementSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Determines if an element can be selected
        /// </summary>
        public bool AllowElement(Element elem)
        {
            // Only elements whose category ValidationService accepts can be picked.
            return Services.ValidationService.IsValidCategory(elem);
        }

        /// <summary>
        /// Determines if a reference can be selected
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Every reference is rejected, so picking relies on AllowElement alone.
            return false;
        }
    }
}
