/*
 * Describes one straight segment: its end points and transforms, level id, and an optional
 * connection at each end. Each Connection pairs a Connector with a location.
 */
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    internal class StraightWrapper
    {
        public XYZ StartPoint { get; set; }
        public Transform StartTransform { get; set; }
        public XYZ EndPoint { get; set; }
        /// <summary>
        /// Null until a connection is assigned for that end.
        /// </summary>
        public Connection? StartConnected { get; set; } = null;
        public Connection? EndConnected { get; set; } = null;
        public ElementId LevelId { get; set; }
        public Transform EndTransform { get; set; }

        public StraightWrapper() { }
    }

    internal class Connection
    {
        public Connector Connector { get; set; }
        public XYZ Location { get; set; }

        public Connection() { }
    }
}
