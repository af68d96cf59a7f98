/*
 * Revit command that builds the installation bill of materials. It resolves the BOM service from
 * the container, asks it for the Installation definition and a free name, then creates the
 * schedule inside one named transaction. It reports Succeeded unless an exception escapes.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.BOM
{
    /// <summary>
    /// Creates the "Installation" schedule under a name not yet taken in the document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class BOMInstallationCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container,
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var bomService = container.Resolve<IBOMService<BOMId, HGSharedParameterETIMClass>>();

            var definition = bomService.NewBOM(BOMId.Installation);
            // The free name is worked out before the transaction opens, from the document as it
            // stands.
            var name = bomService.CreateName(definition, doc);

            // TransactionMode.Manual leaves transactions to the command, so the schedule is
            // created inside this one; its name is what appears in Revit's undo list.
            TransactionManager.Modify(doc,
                settings => settings.Transaction.SetName("ValmeLia - BOM Installation"))
                .Commit((_, _) => bomService.Create(definition, doc, name));

            return Result.Succeeded;
        }
    }
}
