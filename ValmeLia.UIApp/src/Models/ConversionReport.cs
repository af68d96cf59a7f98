using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// The straight fittings made by a conversion, and the trays left unconverted because their
    /// length in millimetres is outside 100-2000 mm.
    /// </summary>
    public class ConversionReport
    {
        public ICollection<Element> NewStraights { get; } = new List<Element>();
        public ICollection<(Element Element, double Length)> InvalidStraights { get; } = new List<(Element Element, double Length)>();

        /// <summary>
        /// The skipped trays are still straights of the run, so they are listed after the new
        /// fittings.
        /// </summary>
        public ICollection<Element> GetAllStraights()
        {
            return NewStraights.Concat(InvalidStraights.Select(s => s.Element)).ToList();
        }
    }
}
