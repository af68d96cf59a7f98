/*
 * A Revit command that takes its about window from the dependency container, shows it as a dialog
 * and then reports success to Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Views.Views.Settings;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Help;

/// <summary>
/// Manual mode means Revit opens no transaction for this command, so any model change would need
/// its own.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class AboutCommand : RevitAppCommand<App>
{
    public override Result Execute(IContainerResolver container,
                                   ExternalCommandData commandData,
                                   ref string message,
                                   ElementSet elements)
    {
        var uiDoc = commandData.Application.ActiveUIDocument;
        var uiApp = uiDoc.Application;

        var view = container.Resolve<AboutView>();
        view.ShowDialog();

        return Result.Succeeded;
    }
}
