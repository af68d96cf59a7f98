// Stand-in for the Revit host (not Revit itself): Selection with picks scripted by the host or a test.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing = 0,
        Element = 1,
        PointOnElement = 2,
        Edge = 3,
        Face = 4,
        LinkedElement = 5
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    // Picks are taken from a queue the host fills (AddPick / AddEscape). A pick the filter rejects
    // is ignored, as Revit ignores clicks on disallowed elements; an empty queue or an Escape
    // entry cancels with Autodesk.Revit.Exceptions.OperationCanceledException.
    public class Selection
    {
        private readonly UIDocument _uiDocument;
        private readonly Queue<Reference> _picks = new Queue<Reference>();
        private List<ElementId> _selected = new List<ElementId>();

        internal Selection(UIDocument uiDocument)
        {
            _uiDocument = uiDocument;
        }

        public void AddPick(Reference reference)
        {
            _picks.Enqueue(reference ?? throw new System.ArgumentNullException(nameof(reference)));
        }

        public void AddPick(Element element, XYZ point = null)
        {
            AddPick(new Reference(element) { GlobalPoint = point });
        }

        public void AddPick(ElementId id, XYZ point = null)
        {
            AddPick(_uiDocument.Document.GetElement(id), point);
        }

        public void AddEscape()
        {
            _picks.Enqueue(null);
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (_picks.Count > 0)
            {
                var reference = _picks.Dequeue();
                if (reference == null)
                {
                    break;
                }

                if (Allows(objectType, selectionFilter, reference))
                {
                    return reference;
                }
            }

            throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            return PickObjects(objectType, selectionFilter, null, null);
        }

        // Takes the queued picks up to the next Escape entry (Finish); pre-selected ones come first.
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt, IList<Reference> pPreSelected)
        {
            var result = (pPreSelected ?? new List<Reference>()).Where(r => Allows(objectType, selectionFilter, r)).ToList();
            // Revit throws OperationCanceledException when the user presses Esc during
            // PickObjects. Here neither an Escape entry nor an empty queue throws. Both end the
            // loop and return what was collected, which may be only the allowed pre-selected
            // references or an empty list.
            while (_picks.Count > 0)
            {
                var reference = _picks.Dequeue();
                if (reference == null)
                {
                    break;
                }

                if (Allows(objectType, selectionFilter, reference))
                {
                    result.Add(reference);
                }
            }

            return result;
        }

        public ICollection<ElementId> GetElementIds()
        {
            return _selected.ToList();
        }

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _selected = elementIds.ToList();
        }

        private bool Allows(ObjectType objectType, ISelectionFilter filter, Reference reference)
        {
            var element = _uiDocument.Document.GetElement(reference.ElementId);
            if (element == null)
            {
                return false;
            }

            return filter == null
                || (filter.AllowElement(element) && (objectType == ObjectType.Element || filter.AllowReference(reference, reference.GlobalPoint)));
        }
    }
}
