/*
 * Creates a DirectShape in a given category from geometry objects, and picks the level whose
 * elevation is nearest zero.
 */
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

public static class DocumentExtensions
{
    public static DirectShape CreateDirectShape(this Document doc, List<GeometryObject> geometryObjects, BuiltInCategory builtInCategory = BuiltInCategory.OST_GenericModel)
    {
        var ds = DirectShape.CreateElement(doc, new ElementId(builtInCategory));
        ds.SetShape(geometryObjects);

        return ds;
    }

    public static Level? GetLevelClosestToZero(this Document doc)
    {
        var collector = new FilteredElementCollector(doc);
        var levels = collector.OfCategory(BuiltInCategory.OST_Levels).WhereElementIsNotElementType().ToElements().Cast<Level>();
        // A level below zero counts by its distance from zero, so -1 beats 2; OrderBy keeps
        // collector order on ties, and no levels gives null.
        var level = levels.OrderBy(l => Math.Abs(l.Elevation)).FirstOrDefault();

        return level;
    }
}
