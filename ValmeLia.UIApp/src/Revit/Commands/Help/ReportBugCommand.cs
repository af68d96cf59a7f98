/*
 * Builds a bug report message through the mailing service resolved as an interface: it sets a
 * fixed subject, adds one fixed recipient, calls Post, and returns Succeeded once Post returns.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Help
{
    [Transaction(TransactionMode.Manual)]
    public class ReportBugCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container,
                    ExternalCommandData commandData,
                    ref string message,
                    ElementSet elements)
        {
            // The subject and recipient are set before Post so the posted message carries them.
            IMailingService mailService = container.Resolve<IMailingService>();
            mailService.Subject = "ValmeLia - Report Bug";
            mailService.Recipients.Add("tools.feedback@support.example");
            mailService.Post();
            return Result.Succeeded;
        }

    }
}
