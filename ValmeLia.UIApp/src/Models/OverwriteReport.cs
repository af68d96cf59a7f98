using System.Collections.Generic;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// The outcome of overwriting a run with another type: the recreated elements and the tee,
    /// end cap and elbow problems to report.
    /// </summary>
    public class OverwriteReport
    {
        public bool ShowTeeReferenceError { get; set; }
        public bool ShowEndCapReferenceError { get; set; }
        public bool ShowElbowPlacementError { get; set; }
        public ReferenceStatus TeeReferenceStatus { get; set; }
        public ReferenceStatus EndCapStatus { get; set; }
        public List<Element> NewStraights { get; set; } = new List<Element>();
        public List<Element> NewEndCaps { get; set; } = new List<Element>();
        public List<Element> NewElbows { get; set; } = new List<Element>();
    }
}
