/*
 * A Revit command that runs the same shared Convert template as the section variant but with the
 * single modify option. The only difference between the two commands is which factory option
 * reaches Convert.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Convert;

[Transaction(TransactionMode.Manual)]
public class ConvertSingleCommand : RevitAppCommand<App>
{
    private Document _doc;
    private UIDocument _uiDoc;
    private UIApplication _app;
    private ValmeLia.UIApp.Abstractions.IMessageService _msgService;
    private IConversionService _conversionService;
    private ISelectionService _selectionService;
    private ICableManagementSystemFactory _cmFactory;

    public override Result Execute(IContainerResolver container,
                                   ExternalCommandData commandData,
                                   ref string message,
                                   ElementSet elements)
    {
        var uiDoc = commandData.Application.ActiveUIDocument;
        var commonTemplate = container.Resolve<CommandTemplates>();
        // This factory call is what separates this command from the section conversion.
        var option = ModifyOptionsFactory.CreateModifySingleOption();
        // The template's Result goes straight back to Revit unchanged.
        return commonTemplate.Convert(uiDoc, option);
    }
}
