/*
 * Abandons editing of run settings. It resolves the run-settings factory and UI service from the
 * container, toggles the combo boxes' enabled state and the run-editing buttons, then restores the
 * factory to the configuration the UI service holds as its initial state. The document is never
 * read or modified.
 */
using Autodesk.Revit.Attributes;
using ValmeLia.UIApp.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Filters;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;

namespace ValmeLia.UIApp.Revit.Commands.RunSettings
{
    [Transaction(TransactionMode.Manual)]
    public class RunSettingCancelCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region class members

            var runSettingFactory = container.Resolve<ValmeLia.UIApp.Abstractions.IRunSettingsFactory>();
            var uiService = container.Resolve<ValmeLia.UIApp.Abstractions.IRunSettingsUIService>();

            #endregion

            uiService.ToggleComboBoxesEnabled();
            uiService.LoadUnloadRunEditingButtons();
            var definition = uiService.InitialConfiguration;
            // The reset runs after the UI toggles and uses the definition held as
            // InitialConfiguration, not the current one.
            runSettingFactory.ResetRunSettings(definition);

            return Result.Succeeded;
        }
    }
}
