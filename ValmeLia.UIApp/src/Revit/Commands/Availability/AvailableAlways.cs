using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Revit.Commands.Availability
{
    /// <summary>
    /// Keeps a button enabled at all times, also with no document open.
    /// </summary>
    public class AvailableAlways : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
