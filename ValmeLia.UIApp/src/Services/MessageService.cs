/*
 * Shows Revit TaskDialogs for errors, warnings, information and yes/no questions. All four share
 * one title set by SetTitle. A null, empty or whitespace title falls back to a default for each
 * kind, such as "Error" or "Warning!".
 */
using ValmeLia.UIApp.Abstractions;
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Services;

public class MessageService : IMessageService
{
    /// <summary>
    /// Shared by all four dialog kinds and kept until SetTitle replaces it. It starts null, so the
    /// defaults apply until a title is set.
    /// </summary>
    private string title;

    public void Error(string message)
    {
        // TitleAutoPrefix is turned off so the caption shows only the chosen title.
        var dialog = new TaskDialog(string.IsNullOrWhiteSpace(title) ? "Error" : title)
        {
            MainContent = message,
            MainIcon = TaskDialogIcon.TaskDialogIconError,
            TitleAutoPrefix = false
        };

        dialog.Show();
    }
    public bool Question(string message)
    {
        var dialog = new TaskDialog(string.IsNullOrWhiteSpace(title) ? "Question" : title)
        {
            MainContent = message,
            MainIcon = TaskDialogIcon.TaskDialogIconInformation,
            TitleAutoPrefix = false,
            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
        };

        var result = dialog.Show();

        // Only an explicit Yes returns true; a No or any other way of closing the dialog returns
        // false.
        return result == TaskDialogResult.Yes;
    }
    public void SetTitle(string newTitle)
    {
        title = newTitle;
    }
    public void Show(string message)
    {
        var dialog = new TaskDialog(string.IsNullOrWhiteSpace(title) ? "Information" : title)
        {
            MainContent = message,
            MainIcon = TaskDialogIcon.TaskDialogIconInformation,
            TitleAutoPrefix = false
        };

        dialog.Show();
    }
    public void Warning(string message)
    {
        var dialog = new TaskDialog(string.IsNullOrWhiteSpace(title) ? "Warning!" : title)
        {
            MainContent = message,
            MainIcon = TaskDialogIcon.TaskDialogIconWarning,
            TitleAutoPrefix = false
        };

        dialog.Show();
    }
}
