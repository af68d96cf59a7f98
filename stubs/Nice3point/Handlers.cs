// Replacement for Nice3point.Revit.Toolkit, written from the add-in's callers: IdlingEventHandler, which runs an action once on the next Idling.
using Autodesk.Revit.UI;

namespace Nice3point.Revit.Toolkit.External.Handlers
{
    public class IdlingEventHandler : IExternalEventHandler
    {
        private readonly ExternalEvent _externalEvent;
        private Action<UIApplication> _action;

        public IdlingEventHandler()
        {
            _externalEvent = ExternalEvent.Create(this);
        }

        public void Raise(Action<UIApplication> action)
        {
            _action = action;
            _externalEvent.Raise();
        }

        public void Execute(UIApplication app)
        {
            var action = _action;
            _action = null;
            action?.Invoke(app);
        }
    }
}
