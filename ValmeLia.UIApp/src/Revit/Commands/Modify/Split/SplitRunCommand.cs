/*
 * Splits a run. It passes the active UI document and the run-unordered modify options to
 * ICommandTemplates.Split, which does the selection and the change, and returns its Result
 * unchanged.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Split
{
    [Transaction(TransactionMode.Manual)]
    public class SplitRunCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var commandTemplates = container.Resolve<ICommandTemplates>();
            var modifyOptions = ModifyOptionsFactory.CreateModifyRunUnorderedOption();

            return commandTemplates.Split(uiDoc, modifyOptions);
        }
    }
}
