using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ValmeLia.DB.Abstractions;

namespace ValmeLia.DB.Services
{
    public class WallService : IWallService
    {
        public Wall CreateWall(Document doc, XYZ start, XYZ end)
        {
            Curve line = Line.CreateBound(start, end);

            // Uses the level with the lowest elevation; throws if the document has no levels.
            Level level = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Levels)
                .WhereElementIsNotElementType().Cast<Level>().OrderBy(w => w.Elevation).First();

            // Must run inside an open transaction; the wall is created as non-structural.
            return Wall.Create(doc, line, level.Id, false);
        }

        /// <summary>
        /// Deletes all Walls in the workspace
        /// </summary>
        /// <param name="doc"></param>
        /// <returns> Returns Element ID of deleted Walls, which may be cascaded due to parent child relationship. </returns>
        public ICollection<ElementId> DeleteAllWalls(Document doc)
        {
            // Get Collector Category Walls
            ICollection<ElementId> wallIds = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Walls)
                .WhereElementIsNotElementType()
                .ToElementIds();

            // Deleting an empty set is avoided; the result may hold more ids than were collected,
            // because dependent elements are deleted too.
            if (wallIds.Any())
                return doc.Delete(wallIds);
            else
                return new ElementId[] { };
        }
    }
}
