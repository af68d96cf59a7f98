/*
 * A Revit command that builds the section-unordered modify option and passes it, with the active
 * UI document, to the shared Convert template, returning that template's Result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Convert;
[Transaction(TransactionMode.Manual)]
public class ConvertSectionCommand : RevitAppCommand<App>
{
    public override Result Execute(IContainerResolver container,
                                   ExternalCommandData commandData,
                                   ref string message,
                                   ElementSet elements)
    {
        var uiDoc = commandData.Application.ActiveUIDocument;
        // The template comes from the container, so the conversion steps themselves live there.
        var commonTemplate = container.Resolve<CommandTemplates>();
        var option = ModifyOptionsFactory.CreateModifySectionUnorderedOption();
        // The Result is passed through unchanged.
        return commonTemplate.Convert(uiDoc, option);
    }
}
