/*
 * Holds the working state for one section: queued straight and union tree nodes, its orientation,
 * transform, end points, level and the connectors to reconnect.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Models
{
    internal class SectionWrapper
    {
        public Queue<TreeNode> Straights { get; set; }

        public Queue<TreeNode> Unions { get; set; }

        public Orientation Orientation { get; set; }

        public Transform? Transform { get; set; }

        public XYZ? StartPoint { get; set; }

        public XYZ? EndPoint { get; set; }

        public List<Connector> ConnectorsToReconnect { get; set; }

        public Level? Level { get; set; }

        /// <summary>
        /// Collections start empty so callers can enqueue and add without null checks. Transform,
        /// points and level stay null until assigned.
        /// </summary>
        public SectionWrapper()
        {
            Straights = new Queue<TreeNode>();
            Unions = new Queue<TreeNode>();
            ConnectorsToReconnect = new List<Connector>();
        }
    }
}
