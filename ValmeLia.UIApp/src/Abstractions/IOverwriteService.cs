/*
 * Contract for replacing an element's type with a new type definition and a new cable tray type.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.Core.Models;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IOverwriteService
    {
        void Overwrite(Autodesk.Revit.DB.Element element, TypeDefinition newDefinition, CableTrayType newCableTrayType);
    }
}
