/*
 * A Revit command for a manual update check. It first resets the pending update version to an
 * empty string and the update delay to DateTime.MinValue in user preferences, then asks the update
 * service for an update. Only a null result makes it show a message saying the version is current.
 * For any other result it shows nothing itself, and it returns Succeeded either way.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Services;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Help;

[Transaction(TransactionMode.Manual)]
public class CheckForUpdatesCommand : RevitAppCommand<App>
{
    public override Result Execute(IContainerResolver container,
                                   ExternalCommandData commandData,
                                   ref string message,
                                   ElementSet elements)
    {
        var updateService = container.Resolve<IUpdateService>();
        var userService = container.Resolve<IUserService>();
        var msgService = container.Resolve<Onbox.Abstractions.V9.IMessageService>();
        // These resets happen before the check, so the check runs with both settings cleared.
        userService.SetPreference(UserSetting.UpdateVersionPending, string.Empty);
        userService.SetPreference(UserSetting.UpdateDelayed, DateTime.MinValue);

        var update = updateService.CheckForUpdate();

        // Null is the only case that gets the up-to-date message.
        if (update is null)
        {
            msgService.SetTitle("ValmeLia - Update");
            msgService.Show("You are using the latest version of the application.");
        }

        return Result.Succeeded;
    }
}
