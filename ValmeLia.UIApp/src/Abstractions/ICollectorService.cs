/*
 * Declares two queries that each read a Revit Document and return a sequence of CableTrayType
 * objects.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ICollectorService
    {
        IEnumerable<CableTrayType> CollectCableTrayTypesWithFittings(Document doc);

        IEnumerable<CableTrayType> CollectBrarorenCableTrayTypes(Document doc);
    }
}
