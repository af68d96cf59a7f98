using System.Linq;

using Autodesk.Revit.DB;

using ValmeLia.UIApp.Extensions;

using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Services
{
    public partial class SplittingService
    {
        /// <summary>
        /// Revit has no BreakCurve for cable trays, so the tray is cut here: it keeps the part from
        /// its start to breakPoint, and a copy takes the rest up to the old end, with a gap of
        /// gapMillimeters around breakPoint left for a union. A neighbour joined at the old end
        /// (connector 1), such as the union of an earlier cut further along, is handed over to the
        /// copy. The two parts are not joined. Returns the copy's id.
        /// </summary>
        private ElementId BreakCableTray(Document doc, ElementId trayId, XYZ breakPoint, int gapMillimeters)
        {
            var cableTray = doc.GetElement(trayId);
            var curve = ((LocationCurve)cableTray.Location).Curve;
            var pt0 = curve.GetEndPoint(0);
            var pt1 = curve.GetEndPoint(1);
            var vec = pt1.Subtract(pt0).Normalize();
            var halfGap = vec.Multiply(UnitExtensions.FromMillimeters(gapMillimeters) / 2);

            var endPartner = cableTray.CollectConnectors().GetConnector(1)?.GetConnectedConnector();
            if (endPartner != null && endPartner.Owner.Id == trayId)
            {
                endPartner = null;
            }

            var newTrayId = ElementTransformUtils.CopyElement(doc, trayId, XYZ.Zero).First();
            var newCableTray = doc.GetElement(newTrayId);
            AdjustMepCurve(newCableTray, breakPoint.Add(halfGap), pt1, false);
            AdjustMepCurve(cableTray, pt0, breakPoint.Subtract(halfGap), false);

            if (endPartner == null)
            {
                return newTrayId;
            }

            doc.Regenerate();
            var shortenedEnd = cableTray.CollectConnectors().GetConnector(1);
            if (shortenedEnd.IsConnectedTo(endPartner))
            {
                shortenedEnd.DisconnectFrom(endPartner);
            }

            // A neighbour still joined while the tray was shortened is dragged along to the new
            // end; it goes back by the length the tray lost, to the old end where the copy ends.
            if (!endPartner.Origin.IsAlmostEqualTo(pt1))
            {
                MoveCableTrayUnion(cableTray, endPartner.Owner, vec, pt1, pt0);
            }

            newCableTray.TryReconnecting(endPartner);
            return newTrayId;
        }
    }
}
