/*
 * Flips one element by inverting its boolean ChangeConverSide shared parameter rather than moving
 * geometry. The element comes from the templates' ValidateSelection, and the parameter is looked
 * up through the shared-parameters factory. If either is missing, the command returns Failed
 * before any transaction starts.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Revit.Commands.Templates;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Flip
{
    [Transaction(TransactionMode.Manual)]
    public class FlipSingleCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var doc = uiDoc.Document;

            var commandTemplates = container.Resolve<ICommandTemplates>();
            var sharedParametersFactory = container.Resolve<ISharedParametersFactory<HGSharedParameterETIMClass>>();

            Element element = commandTemplates.ValidateSelection(uiDoc);

            if (element is null) return Result.Failed;

            Parameter switchCoverSideParam = sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.ChangeConverSide, element);

            if (switchCoverSideParam is null) return Result.Failed;

            // The value is read before the transaction and the lambda writes its negation, so
            // running the command twice restores the original value.
            bool switchCoverSide = switchCoverSideParam.AsBool();

            // The transaction name ends with the description text of Scope.SingleElement.
            TransactionManager.Modify(doc,
                settings => settings.Transaction.SetName("ValmeLia - Flip " + Scope.SingleElement.GetDescription()))
                .Commit((_, _) => switchCoverSideParam.Set(!switchCoverSide));

            return Result.Succeeded;
        }
    }
}
