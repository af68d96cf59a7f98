/*
 * Ends run-settings editing by making the same two UI calls as RunSettingEditCommand. It then
 * passes the current configuration to ResetRunSettings. RunSettingResetCommand passes the stored
 * InitialConfiguration instead.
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
    public class RunSettingSaveCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var runSettingsUIService = container.Resolve<IRunSettingsUIService>();
            var runSettingsFactory = container.Resolve<IRunSettingsFactory>();

            runSettingsUIService.ToggleComboBoxesEnabled();
            runSettingsUIService.LoadUnloadRunEditingButtons();
            var config = runSettingsFactory.GetCurrentConfiguration();
            runSettingsFactory.ResetRunSettings(config);

            return Result.Succeeded;
        }
    }
}
