using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Views.Views.BOM;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.BOM
{
    /// <summary>
    /// Asks for the run id, start value, step, prefix and suffix, then numbers the picked run.
    /// The pick happens after the dialog has closed.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EnumerateCommand : RevitAppCommand<App>
    {
        public override Result Execute(
            IContainerResolver container,
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var view = container.Resolve<EnumerateRunView>();

            if (view.ShowDialog() != true) return Result.Cancelled;

            view.Enumerate(uiDoc);

            return Result.Succeeded;
        }
    }
}
