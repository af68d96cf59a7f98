// Stand-in for the Revit host (not Revit itself): TaskDialog with answers scripted by the host or a test.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon
    {
        TaskDialogIconNone = 0,
        TaskDialogIconWarning = 1,
        TaskDialogIconError = 2,
        TaskDialogIconInformation = 3,
        TaskDialogIconShield = 4
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8
    }

    // Show() records the dialog in Shown and returns the next queued answer; with none queued the
    // user closes the dialog (TaskDialogResult.Close).
    public class TaskDialog
    {
        public TaskDialog(string title)
        {
            Title = title;
        }

        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();
        public static List<TaskDialog> Shown { get; } = new List<TaskDialog>();

        public string Title { get; set; }
        public string MainContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;

        public TaskDialogResult Show()
        {
            Shown.Add(this);
            return Answers.Count > 0 ? Answers.Dequeue() : TaskDialogResult.Close;
        }
    }
}
