/*
 * Holds a list of elements and a list of points, both initialised empty so callers can add to them
 * directly.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
namespace ValmeLia.UIApp.Models
{
    public class UnsplitReport
    {
        public ICollection<Element> UnsplittedTrays { get; set; } = new List<Element>();
        public ICollection<XYZ> UnionsLocations { get; set; } = new List<XYZ>();
    }
}
