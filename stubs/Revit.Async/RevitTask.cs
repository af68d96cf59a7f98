// Replacement for Revit.Async, written from the add-in's callers: RevitTask.Initialize (the add-in runs no RevitTask work).
using Autodesk.Revit.UI;

namespace Revit.Async
{
    public static class RevitTask
    {
        internal static UIControlledApplication Application { get; private set; }

        public static void Initialize(UIControlledApplication application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
        }
    }
}

namespace Revit.Async.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
