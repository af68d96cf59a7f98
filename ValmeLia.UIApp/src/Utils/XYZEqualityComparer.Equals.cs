using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Utils
{
    public partial class XYZEqualityComparer
    {
        /// <summary>
        /// Points are equal when they coincide within Revit's default tolerance.
        /// </summary>
        public bool Equals(XYZ x, XYZ y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }
            return x.IsAlmostEqualTo(y);
        }
    }
}
