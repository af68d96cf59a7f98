/*
 * Joins a split section back together. It passes the active UI document and the section-unordered
 * modify options to ICommandTemplates.UnSplit and returns the template's Result unchanged.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Unsplit
{
    [Transaction(TransactionMode.Manual)]
    public class UnsplitSectionCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var commandTemplates = container.Resolve<ICommandTemplates>();
            var modifyOptions = ModifyOptionsFactory.CreateModifySectionUnorderedOption();

            return commandTemplates.UnSplit(uiDoc, modifyOptions);
        }
    }
}
