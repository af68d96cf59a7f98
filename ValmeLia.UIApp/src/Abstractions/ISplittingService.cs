/*
 * Splits cable trays at given points or under modify options, and reverses splits, returning a
 * report.
 */
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface ISplittingService
    {
        /// <summary>
        /// Returns the resulting elements; createUnions defaults to true.
        /// </summary>
        List<Autodesk.Revit.DB.Element> SplitCableTrayByPoints(Autodesk.Revit.DB.Element cableTray, IEnumerable<XYZ> points, bool createUnions = true);

        void Split(Autodesk.Revit.DB.Element element, IModifyOptions options, XYZ flowReferencePoint = null);

        UnsplitReport Unsplit(Autodesk.Revit.DB.Element element, IModifyOptions options);
    }
}
