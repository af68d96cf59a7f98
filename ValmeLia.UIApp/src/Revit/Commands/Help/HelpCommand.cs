/*
 * Resolves the help window from the container and shows it with Revit's main window handle as its
 * owner, then returns Succeeded once Show returns.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Views.Views.Help;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Options;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;
using System.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace ValmeLia.UIApp.Revit.Commands.Help
{
    [Transaction(TransactionMode.Manual)]
    public class HelpCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container,
                    ExternalCommandData commandData,
                    ref string message,
                    ElementSet elements)
        {
            // No document is read, so the command does not depend on an open model.
            var view = container.Resolve<HelpView>();
            view.Show(commandData.Application.MainWindowHandle);
            return Result.Succeeded;

        }
    }
}
