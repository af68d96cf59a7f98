using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// The direction of a straight node: the flow enters at StartPoint and leaves at EndPoint.
    /// </summary>
    public class NodeFlow
    {
        public XYZ StartPoint { get; }
        public XYZ EndPoint { get; }

        public NodeFlow(XYZ startPoint, XYZ endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
    }
}
