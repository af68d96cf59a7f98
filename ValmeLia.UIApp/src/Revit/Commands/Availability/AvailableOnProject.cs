using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Revit.Commands.Availability
{
    /// <summary>
    /// Enables a button only while a project document (not a family document) is active.
    /// </summary>
    public class AvailableOnProject : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            var doc = applicationData?.ActiveUIDocument?.Document;

            return doc != null && !doc.IsFamilyDocument;
        }
    }
}
