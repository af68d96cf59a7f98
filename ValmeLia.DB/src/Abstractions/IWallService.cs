/*
 * Declares creating a wall between two points and deleting every document wall.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ValmeLia.DB.Abstractions
{
    public interface IWallService
    {
        Wall CreateWall(Document doc, XYZ start, XYZ end);
        ICollection<ElementId> DeleteAllWalls(Document doc);
    }
}
