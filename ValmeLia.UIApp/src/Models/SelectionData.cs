/*
 * Bundles the level, its vertical offset, the type definition and the cable tray type chosen
 * together.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using ValmeLia.Core.Models;

namespace ValmeLia.UIApp.Models
{
    public class SelectionData
    {
        /// <summary>
        /// null! only silences nullability warnings; these properties stay null until a caller sets
        /// them.
        /// </summary>
        public Level Level { get; set; } = null!;

        public double LevelZOffset { get; set; }

        public TypeDefinition Definition { get; set; } = null!;

        public CableTrayType CableTrayType { get; set; } = null!;

        public SelectionData() { }
    }
}
