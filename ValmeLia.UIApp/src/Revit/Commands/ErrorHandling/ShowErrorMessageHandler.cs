using System;
using ValmeLia.UIApp.Services;
using Onbox.Revit.V9.Commands.ErrorHandlers;

namespace ValmeLia.UIApp.Revit.Commands.ErrorHandling
{
    /// <summary>
    /// Receives the exception a command threw and shows its message in a TaskDialog, so the error
    /// counts as handled.
    /// </summary>
    public class ShowErrorMessageHandler : IRevitCommandErrorHandler
    {
        public bool Handle(ICommandInfo commandInfo, Exception exception)
        {
            var msgService = new MessageService();
            msgService.SetTitle("ValmeLia - Error");
            msgService.Error(exception?.Message ?? "An unknown error occurred.");

            return true;
        }
    }
}
