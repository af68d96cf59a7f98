/*
 * Starts Revit's built-in Split Element tool through PostCommand. Succeeded only means the command
 * was queued, since a posted command runs after this one returns. Failed is returned when Revit
 * reports that the command cannot be posted.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Split
{
    [Transaction(TransactionMode.Manual)]
    public class SplitElementCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application.ActiveUIDocument.Application;
            RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.SplitElement);

            if (uiapp.CanPostCommand(commandId))
            {
                uiapp.PostCommand(commandId);
                return Result.Succeeded;
            }
            return Result.Failed;
        }
    }
}
