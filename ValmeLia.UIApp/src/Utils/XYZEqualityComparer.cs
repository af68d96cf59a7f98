/*
 * Hash half of an XYZ equality comparer, using XYZ's own hash code.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Utils
{
    public partial class XYZEqualityComparer : IEqualityComparer<XYZ>
    {
        public int GetHashCode(XYZ obj)
        {
            return obj.GetHashCode();
        }
    }
}
