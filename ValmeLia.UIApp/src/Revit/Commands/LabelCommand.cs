/*
 * Defines a Revit external command in manual transaction mode whose execution does nothing and
 * immediately reports success, so invoking it leaves the model unchanged.
 */
using Autodesk.Revit.Attributes;
using ValmeLia.UIApp.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Filters;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class LabelCommand : RevitAppCommand<App>
{
    public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        return Result.Succeeded;
    }
}
