using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Services;

namespace ValmeLia.UIApp.Revit.Commands.Availability
{
    /// <summary>
    /// As AvailableOnProject, and greyed while the run configuration is being edited, which the
    /// static RunSettingsUIService.RunSettingsEnabled flag tells.
    /// </summary>
    public class AvailableWhenNotEditingRunConfiguration : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return new AvailableOnProject().IsCommandAvailable(applicationData, selectedCategories)
                && !RunSettingsUIService.RunSettingsEnabled;
        }
    }
}
