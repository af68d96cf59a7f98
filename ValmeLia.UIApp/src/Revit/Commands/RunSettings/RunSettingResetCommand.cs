/*
 * Discards edits to the run settings by passing InitialConfiguration to ResetRunSettings. That
 * value is stored by RunSettingEditCommand, so what is restored depends on that command having run
 * first.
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
    public class RunSettingResetCommand : RevitAppCommand<App>
    {

        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var runSettingsFactory = container.Resolve<IRunSettingsFactory>();
            var runSettingsUIService = container.Resolve<IRunSettingsUIService>();

            var config = runSettingsUIService.InitialConfiguration;
            runSettingsFactory.ResetRunSettings(config);

            return Result.Succeeded;
        }
    }
}
