/*
 * Checks validity: a market reference's status, whether an element is a valid part of a system,
 * and whether a cable tray type qualifies.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IValidationService
    {
        ReferenceStatus GetReferenceStatus(string marketReference);

        bool IsElementValidPartOfSystem(Element element);

        bool IsCableTrayTypeValidValmeLia(CableTrayType type);
    }
}
