/*
 * Turns plugin reports and failures into user-facing message text and hands it to the injected
 * message service. Each public method sets the title first and then calls Error or Warning. The
 * report-based methods return early without showing anything when their report holds nothing to
 * show. The overwrite method adds one paragraph per reported problem and always ends with a
 * closing instruction. Fitting statuses are not formatted here but by the cable management system
 * factory.
 */
using System.Linq;
using Autodesk.Revit.DB;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;

namespace ValmeLia.UIApp.Services;

/// <summary>
/// Builds the dialog text for the message service. It keeps no state beyond the two injected
/// services.
/// </summary>
public class MessageFactory : IMessageFactory
{
    private readonly IMessageService _msgService;
    private ICableManagementSystemFactory _cmFactory;

    public MessageFactory(IMessageService msgService, ICableManagementSystemFactory cmFactory)
    {
        _msgService = msgService;
        _cmFactory = cmFactory;
    }

    public void ErrorInvalidSelection()
    {
        _msgService.SetTitle("ValmeLia - Invalid selection");

        _msgService.Error("Picked element is not valid Braroren Cable Management System.");
    }

    /// <summary>
    /// Shows a warning listing every project family that was renamed during loading, with its old
    /// and new name.
    /// </summary>
    public void LoadFamiliesWarning(FamiliesLoadReport report)
    {
        // With no renamed families, nothing is shown at all.
        if (!report.RenamedFamilies.Any())
            return;

        var renamedFamiliesFirstPart = "Some of the families existing in the project have to be renamed in order to avoid clashes:";

        // Each entry starts on its own line and entries are joined with a comma and a space, so
        // {A: A1, B: B1} gives "\nA => A1, \nB => B1".
        var renamedFamilies = string.Join(", ", report.RenamedFamilies
            .Select(x => $"\n{x.Key} => {x.Value}"));

        var firstPart = $"{renamedFamiliesFirstPart}\n{renamedFamilies}";

        var secondPart = $"\n\nThe current plugin does not support manually copying runs between projects. To utilize all functionalities of the ValmeLia, please recreate your configuration in the current project.";

        var messageString = $"{firstPart}{secondPart}";

        _msgService.SetTitle("ValmeLia - Load families warning");

        _msgService.Warning(messageString);
    }

    public void ShowOverwriteErrors(OverwriteReport overwriteReport, ConversionReport conversionReport)
    {
        // Returns silently unless at least one of the four problem flags or lists is set.
        if (!overwriteReport.ShowTeeReferenceError && !overwriteReport.ShowEndCapReferenceError
                                                   && !overwriteReport.ShowElbowPlacementError && !conversionReport.InvalidStraights.Any())
            return;

        string message = string.Empty;

        if (overwriteReport.ShowTeeReferenceError)
        {
            string teeReferenceStatus = _cmFactory.FormatFittingStatus(overwriteReport.TeeReferenceStatus);

            // Uses plain assignment rather than += because the tee paragraph is always the first
            // one and the message is still empty here.
            message =
                $"{FittingType.Tee} status for new configurations is: {teeReferenceStatus}.\n\n";
        }

        if (overwriteReport.ShowEndCapReferenceError)
        {
            var endCapStatus = _cmFactory.FormatFittingStatus(overwriteReport.EndCapStatus);

            message += $"{FittingType.End} status for new configurations is: {endCapStatus}.\n\n";
        }

        if (overwriteReport.ShowElbowPlacementError)
        {
            message += $"Some of the elbows can't be recreated.\n\n";
        }

        if (conversionReport.InvalidStraights.Any())
        {
            // Each invalid straight is a pair: an element, whose Id is printed, and its length,
            // giving one line per element.
            var result = string.Join("\n", conversionReport.InvalidStraights.Select(s =>
                $"ElementId: {s.Item1.Id} | Length: {s.Item2}"));

            message += $"Some of the elements with invalid lengths can't be converted:\n{result}\n\n";
        }

        // Always appended, so the dialog ends with this instruction whichever paragraphs came
        // before.
        message += $"Please review your run and make any necessary changes or choose a different configuration.";

        _msgService.SetTitle("ValmeLia - Overwrite errors");
        _msgService.Error(message);
    }

    /// <summary>
    /// Reports that the default email client could not be opened and points to sending feedback
    /// manually.
    /// </summary>
    public void ErrorCantOpenEmailClient()
    {
        _msgService.SetTitle("ValmeLia - Can't open email client.");
        _msgService.Error($"Please confirm if you have an email client installed and set as the default app, or manually send us an email at feedback@cabletools.example.");

    }
}
