// Stand-in for the Revit host (not Revit itself): external command/application interfaces, command data and external events.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    // The host fills Application before calling IExternalCommand.Execute.
    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
    }

    // Raised events wait until the host raises Idling (UIApplication.RaiseIdling), then run once.
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> Pending = new List<ExternalEvent>();
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            _handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            return new ExternalEvent(handler ?? throw new Exceptions.ArgumentException("The handler is null."));
        }

        /// <summary>
        /// Returns nothing in this stub, unlike Revit, whose Raise returns an ExternalEventRequest.
        /// Raising an event that is already pending adds no second entry, so its handler runs once
        /// at the next RunPending.
        /// </summary>
        public void Raise()
        {
            if (!Pending.Contains(this))
            {
                Pending.Add(this);
            }
        }

        internal static void RunPending(UIApplication app)
        {
            var raised = Pending.ToList();
            Pending.Clear();
            foreach (var externalEvent in raised)
            {
                externalEvent._handler.Execute(app);
            }
        }

        internal static void Clear()
        {
            Pending.Clear();
        }
    }
}
