// Stand-in for the Revit host (not Revit itself): the in-memory document with its undo log.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();
        private readonly Dictionary<string, Element> _byUniqueId = new Dictionary<string, Element>();
        private readonly Dictionary<BuiltInCategory, Category> _categories = new Dictionary<BuiltInCategory, Category>();
        private readonly string _episode = Guid.NewGuid().ToString();
        private int _nextId = 100000;
        private bool _unrecorded;
        internal Electrical.CableTraySizes TraySizes;

        // One undo list per open scope: TransactionGroup, Transaction, SubTransaction (innermost last).
        internal readonly List<TransactionScope> Scopes = new List<TransactionScope>();
        private readonly HashSet<ElementId> _added = new HashSet<ElementId>();
        private readonly HashSet<ElementId> _modified = new HashSet<ElementId>();
        private readonly HashSet<ElementId> _deleted = new HashSet<ElementId>();

        internal Document(Application application, string title)
        {
            Application = application;
            Title = title;
            Create = new Creation.Document(this);
        }

        public Application Application { get; }
        public string Title { get; }
        public Creation.Document Create { get; }
        public bool IsValidObject { get; internal set; } = true;
        public bool IsFamilyDocument { get; internal set; }
        public View ActiveView { get; internal set; }
        public ProjectInfo ProjectInformation { get; internal set; }
        internal bool IsModifiable => Scopes.Any(s => s.IsTransaction);

        // Closes the document without saving; it is no longer valid afterwards.
        public bool Close(bool saveModified)
        {
            // saveModified is ignored, nothing is written and no DocumentClosing or DocumentClosed
            // event is raised here, unlike Revit, which saves the changes when saveModified is
            // true and raises both events.
            IsValidObject = false;
            return true;
        }

        internal IEnumerable<Element> Elements => _elements.Where(e => !e.Deleted);

        internal Category GetCategory(BuiltInCategory category)
        {
            if (!_categories.TryGetValue(category, out var c))
                _categories[category] = c = new Category(category, category.ToString().Substring(4));
            return c;
        }

        public Element GetElement(ElementId id) => id != null && _byId.TryGetValue(id.IntegerValue, out var e) && !e.Deleted ? e : null;
        public Element GetElement(string uniqueId) => uniqueId != null && _byUniqueId.TryGetValue(uniqueId, out var e) && !e.Deleted ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        public void Regenerate()
        {
            // Only the transaction check is done here, unlike Revit, where Regenerate also brings
            // the model up to date.
            if (!IsModifiable)
                throw new Exceptions.InvalidOperationException("Regeneration requires an open transaction.");
        }

        // Runs setup code (template, loading) without needing a transaction.
        internal void Unrecorded(Action action)
        {
            var was = _unrecorded;
            _unrecorded = true;
            try { action(); }
            finally { _unrecorded = was; }
        }

        // Called before every model change: checks that a transaction is open and records how to undo the change.
        internal void Modify(Element element, Action undo)
        {
            if (_unrecorded)
                return;
            if (!IsModifiable)
                throw new Exceptions.InvalidOperationException("Attempt to modify the model outside of transaction.");
            Scopes[Scopes.Count - 1].Undo.Add(undo);
            if (element != null && element.Document == this && element.Id != ElementId.InvalidElementId && !_added.Contains(element.Id))
                _modified.Add(element.Id);
        }

        internal T AddElement<T>(T element) where T : Element
        {
            Modify(null, () => Forget(element));
            element.Id = new ElementId(_nextId++);
            element.UniqueId = $"{_episode}-{element.Id.IntegerValue:x8}";
            _elements.Add(element);
            _byId[element.Id.IntegerValue] = element;
            _byUniqueId[element.UniqueId] = element;
            if (!_unrecorded)
                _added.Add(element.Id);
            return element;
        }

        private void Forget(Element element)
        {
            element.Deleted = true;
            _elements.Remove(element);
            _byId.Remove(element.Id.IntegerValue);
            _byUniqueId.Remove(element.UniqueId);
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var element = GetElement(elementId) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            var result = new List<ElementId>();
            DeleteWithDependents(element, result);
            return result;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var result = new List<ElementId>();
            foreach (var id in elementIds)
            {
                var element = GetElement(id);
                if (element == null && !result.Contains(id))
                    throw new Exceptions.ArgumentException("The element does not exist in the document.");
                if (element != null)
                    DeleteWithDependents(element, result);
            }
            return result;
        }

        private void DeleteWithDependents(Element element, List<ElementId> deleted)
        {
            if (element.Deleted)
                return;
            Modify(null, () => element.Deleted = false);
            foreach (var c in element.AllConnectors)
                foreach (var other in c.Partners.ToList())
                    c.DisconnectFrom(other);
            element.Deleted = true;
            deleted.Add(element.Id);
            if (!_added.Remove(element.Id))
                _deleted.Add(element.Id);
            _modified.Remove(element.Id);
            foreach (var dependent in _elements.Where(e => !e.Deleted && e.DependsOn(element)).ToList())
                DeleteWithDependents(dependent, deleted);
        }

        // Connects each free end connector of element to a free end connector of another element at the same origin.
        internal void ConnectCoincident(Element element)
        {
            foreach (var c in element.AllConnectors.Where(c => !c.IsConnected))
            {
                var other = Elements.Where(e => e != element).SelectMany(e => e.AllConnectors)
                    .FirstOrDefault(o => !o.IsConnected && o.Origin.DistanceTo(c.Origin) < 1e-6);
                other?.ConnectTo(c);
            }
        }

        internal void OpenScope(TransactionScope scope)
        {
            if (scope.IsTransaction && scope.Kind == ScopeKind.Transaction && Scopes.Any(s => s.IsTransaction))
                throw new Exceptions.InvalidOperationException("Another transaction is already open.");
            if (scope.Kind == ScopeKind.SubTransaction && !Scopes.Any(s => s.IsTransaction))
                throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            if (scope.Kind == ScopeKind.Group && Scopes.Any(s => s.IsTransaction))
                throw new Exceptions.InvalidOperationException("A transaction group cannot start inside a transaction.");
            if (Scopes.Count == 0)
            {
                _added.Clear();
                _modified.Clear();
                _deleted.Clear();
            }
            Scopes.Add(scope);
        }

        internal void CloseScope(TransactionScope scope, bool commit)
        {
            var index = Scopes.IndexOf(scope);
            if (index < 0)
                throw new Exceptions.InvalidOperationException("The transaction is not open.");
            // Close inner scopes first (rolled back), as Revit requires them to be finished.
            for (var i = Scopes.Count - 1; i > index; i--)
                CloseScope(Scopes[i], false);
            Scopes.RemoveAt(index);
            if (!commit)
            {
                Unrecorded(() =>
                {
                    for (var i = scope.Undo.Count - 1; i >= 0; i--)
                        scope.Undo[i]();
                });
            }
            else if (index > 0)
            {
                Scopes[index - 1].Undo.AddRange(scope.Undo);
            }

            if (commit && scope.Kind == ScopeKind.Transaction)
            {
                var args = new DocumentChangedEventArgs(this, _added.Where(id => GetElement(id) != null).ToList(),
                    _modified.Where(id => GetElement(id) != null).ToList(), _deleted.ToList());
                _added.Clear();
                _modified.Clear();
                _deleted.Clear();
                Application?.RaiseDocumentChanged(this, args);
            }
            else if (!commit && scope.Kind == ScopeKind.Transaction)
            {
                _added.Clear();
                _modified.Clear();
                _deleted.Clear();
            }
        }
    }
}
