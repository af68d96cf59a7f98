/*
 * Reverts a single element. It passes the active UI document and the single-element modify option
 * from ModifyOptionsFactory to ICommandTemplates.Revert and returns the template's Result
 * unchanged.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Revert
{
    [Transaction(TransactionMode.Manual)]
    public class RevertSingleCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var commandTemplates = container.Resolve<ICommandTemplates>();
            var modifyOptions = ModifyOptionsFactory.CreateModifySingleOption();

            return commandTemplates.Revert(uiDoc, modifyOptions);
        }
    }
}
