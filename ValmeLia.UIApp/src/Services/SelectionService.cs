/*
 * Lets the user pick one element in the Revit document that passes CableManagementSelectionFilter,
 * returning either the pick reference or the element itself. PickElement builds on PickReference,
 * so both return null instead of throwing when the user cancels.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Revit.Filters;

namespace ValmeLia.UIApp.Services
{
    /// <summary>
    /// Implementation of <see cref="ISelectionService"/>.
    /// </summary>
    public class SelectionService : ISelectionService
    {
        /// <inheritdoc/>
        public Element PickElement(UIDocument uiDoc, string message = null)
        {
            Reference reference = this.PickReference(uiDoc, message);
            if (reference is null)
                return null;

            ElementId elemId = reference.ElementId;

            // A reference carrying the invalid id has no element to look up, so it is treated like
            // a cancelled pick.
            if (elemId == ElementId.InvalidElementId)
                return null;

            return uiDoc.Document.GetElement(elemId);
        }

        /// <inheritdoc/>
        public Reference PickReference(UIDocument uiDoc, string message = null)
        {
            message ??= "Pick Braroren cable management element or press Esc to cancel";

            if (uiDoc is null)
                throw new System.ArgumentNullException(nameof(uiDoc));

            Reference reference;
            try
            {
                // Blocks until the user clicks an element the filter accepts or presses Esc.
                reference = uiDoc.Selection.PickObject(
                    ObjectType.Element,
                    new CableManagementSelectionFilter(),
                    message
                );
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Esc raises this exception; mapping it to null lets callers treat a cancel as
                // nothing picked.
                return null;
            }

            return reference;
        }
    }
}
