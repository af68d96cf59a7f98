/*
 * Revit command for end-covers. It resolves the shared command templates from the container and
 * hands the active UI document to PlaceFitting with FittingType.End. Whatever result that returns,
 * a cancel or failure included, becomes the command's own result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Revit.Commands.Templates;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Components
{
    /// <summary>
    /// Places end-covers of the current run configuration; the placement template does the work.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EndCapCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container,
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var commandTemplates = container.Resolve<ICommandTemplates>();

            // TeeCommand uses the same template; only the fitting type differs.
            return commandTemplates.PlaceFitting(uiDoc, FittingType.End);
        }
    }
}
