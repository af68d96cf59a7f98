/*
 * Declares the operations on cable tray types and their fittings in a Revit document. These cover
 * creating a CableTrayType from a TypeDefinition, which also reports family loading through an out
 * FamiliesLoadReport, and finding or deleting the type behind a definition or element. They also
 * cover listing a type's fittings as FittingType and FamilySymbol pairs, placing a fitting through
 * a UIDocument and returning the new ids, removing given placements, and reading and formatting a
 * fitting's ReferenceStatus.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ICableManagementSystemFactory
    {
        CableTrayType CreateSystem(Document doc, TypeDefinition definition, out FamiliesLoadReport report);

        SelectionData GetElementData(Element element, SelectionDataConfiguration config);

        void DeleteSystem(Document doc, TypeDefinition type);

        CableTrayType GetElementCableTrayType(Element element);

        CableTrayType GetCMTypeFromDefinition(Document doc, TypeDefinition definition);

        FamilySymbol GetSystemFitting(CableTrayType cableTrayType, FittingType type);

        ICollection<ElementId> PlaceFitting(FamilySymbol symbol, TypeDefinition definition, UIDocument uiDoc);

        IEnumerable<(FittingType, FamilySymbol)> GetSystemFittings(CableTrayType cableTrayType);

        IEnumerable<ElementId> RemoveInvalidFittings(IEnumerable<ElementId> invalidPlacements, Document doc);

        ReferenceStatus GetFittingStatus(FamilySymbol symbol);

        string FormatFittingStatus(ReferenceStatus status);
    }
}
