/*
 * Declares creating a CableTray from a type and TypeDefinition; level, offset and view default to
 * null, and hiding defaults to true.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.Core.Models;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IDrawingService
    {
        CableTray CreateReferenceCableTray(CableTrayType cableTrayType, TypeDefinition type, Level refLevel = null, double? zOffset = null, View view = null, bool hideTempCableTray = true);
    }
}
