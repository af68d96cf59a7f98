/*
 * Enters run-settings editing. It toggles the settings combo boxes and the editing buttons through
 * the UI service. It then stores the current configuration as InitialConfiguration, the value
 * RunSettingResetCommand later passes back to ResetRunSettings.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.RunSettings
{
    [Transaction(TransactionMode.Manual)]
    public class RunSettingEditCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var runSettingsUIService = container.Resolve<IRunSettingsUIService>();
            var runSettingsFactory = container.Resolve<IRunSettingsFactory>();

            runSettingsUIService.ToggleComboBoxesEnabled();
            runSettingsUIService.LoadUnloadRunEditingButtons();
            runSettingsUIService.InitialConfiguration = runSettingsFactory.GetCurrentConfiguration();

            return Result.Succeeded;
        }
    }
}
