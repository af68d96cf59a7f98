/*
 * Starts the convert operation on a run. It reads the active UI document, resolves the concrete
 * CommandTemplates from the container and passes both to its Convert method, together with the
 * run-unordered modify options from ModifyOptionsFactory. Convert's Result becomes this command's
 * result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Convert
{
    [Transaction(TransactionMode.Manual)]
    public class ConvertRunCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var commandTemplates = container.Resolve<CommandTemplates>();
            var modifyOptions = ModifyOptionsFactory.CreateModifyRunUnorderedOption();

            return commandTemplates.Convert(uiDoc, modifyOptions);
        }
    }
}
