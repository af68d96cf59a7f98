/*
 * Builds a feedback message through the mailing service: it sets a fixed improvement-idea subject,
 * adds one fixed recipient and posts the message, then returns Succeeded.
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
    public class ImprovementIdeaCommand : RevitAppCommand<App>
    {
        public override Result Execute(IContainerResolver container,
                    ExternalCommandData commandData,
                    ref string message,
                    ElementSet elements)
        {
            // Resolves the concrete MailingService type, while the bug report command resolves the
            // interface; subject and recipient are set before Post so the posted message carries
            // them.
            MailingService mailService = container.Resolve<MailingService>();
            mailService.Subject = "ValmeLia - Improvement Idea";
            mailService.Recipients.Add("tools.feedback@support.example");
            mailService.Post();


            return Result.Succeeded;
        }

    }
}
