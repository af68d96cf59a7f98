/*
 * Creates a one-foot cable tray of a given type and size to serve as a reference, then hides it in
 * the active view. The level comes from refLevel, else from a plan view's generating level, else
 * from the level closest to zero. The tray runs along X at the given height. Before sizing, the
 * width and height are added to the document's cable tray size table when they are missing. Revit
 * only creates and edits elements inside an open transaction, so callers must provide one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Abstractions;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using System;
using System.Collections.Generic;
using System.Linq;



namespace ValmeLia.UIApp.Services
{
    public class DrawingService : Abstractions.IDrawingService
    {
        public DrawingService()
        {
        }

        /// <summary>
        /// Method for drawing cable tray with definition - Width and Height taken from TypeDefinition
        /// </summary>
        /// <param name="cableTrayType">Cable tray that will be added</param>
        /// <param name="refLevel">Level at which cable tray will be added</param>
        /// <param name="type">Definition of cableTray</param>
        /// <param name="zOffset">Z offset at which the cable tray will be drawn</param>
        /// <param name="view">Used for extracting level information if no refLevel is provided</param>
        /// <returns></returns>
        public CableTray CreateReferenceCableTray(CableTrayType cableTrayType, TypeDefinition type, Level refLevel = default, double? zOffset = default, View view = default, bool hideTempCableTray = true)
        {
            var doc = cableTrayType.Document;

            Level level = null;

            // Level priority: the explicit level first, then the generating level of a plan view,
            // then the level closest to zero.
            if (refLevel != null)
            {
                level = refLevel;
            }
            else if (CheckIfViewIsPlan(view))
            {
                level = view.GenLevel;
            }
            else
            {
                level = doc.GetLevelClosestToZero();
            }

            // A missing zOffset means the tray is drawn at height 0.
            double offset = 0.0;

            if (zOffset.HasValue)
            {
                offset = zOffset.Value;
            }

            // Revit lengths are in feet, so the tray runs 1 ft along X at the offset height, with
            // the same value also set as its level offset.
            var cableTray = CableTray.Create(doc, cableTrayType.Id, new XYZ(0.0, 0.0, offset), new XYZ(1.0, 0.0, offset), level.Id);
            cableTray.LevelOffset = offset;

            // Definition sizes are in millimetres; 200 mm becomes about 0.656 ft.
            var cableTrayWidth = Convert.ToDouble(type.Width).FromMillimeters();
            var cableTrayHeight = Convert.ToDouble(type.Height).FromMillimeters();


            // Both sizes go into the size table before they are set on the tray.
            UpdateCableTraySizes(doc, new[] { cableTrayWidth, cableTrayHeight });

            cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(cableTrayWidth);
            cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(cableTrayHeight);

            if (hideTempCableTray)
            {
                // The tray is hidden only when it is not hidden already and the view allows it to
                // be hidden.
                var activeView = doc.ActiveView;

                if (!cableTray.IsHidden(activeView) && cableTray.CanBeHidden(activeView))
                {
                    activeView.HideElements(new List<ElementId>() { cableTray.Id });
                }
            }

            return cableTray;
        }

        /// <summary>
        /// Adds each value not already in the document's cable tray size table as an MEPSize with
        /// the same nominal, inner and outer size, marked for use in size lists and in sizing.
        /// Values are compared exactly as doubles.
        /// </summary>
        private void UpdateCableTraySizes(Document doc, double[] sizes)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }

            var cableTraySizes = CableTraySizes.GetCableTraySizes(doc);

            foreach (var size in sizes)
            {
                if (!cableTraySizes.Contains(size))
                {
                    var mepSize = new MEPSize(size, size, size, true, true);
                    cableTraySizes.AddSize(mepSize);
                }
            }
        }

        /// <summary>
        /// Counts ceiling, floor, engineering and area plans as plan views; null and every other
        /// view type return false.
        /// </summary>
        private bool CheckIfViewIsPlan(View view)
        {
            if (view == null)
            {
                return false;
            }

            if (view.ViewType == ViewType.CeilingPlan || view.ViewType == ViewType.FloorPlan || view.ViewType == ViewType.EngineeringPlan || view.ViewType == ViewType.AreaPlan)
            {
                return true;
            }
            return false;
        }
    }
}
