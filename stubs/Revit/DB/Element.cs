// Stand-in for the Revit host (not Revit itself): ids, categories and the element base classes.
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }
        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : b is not null && a.IntegerValue == b.IntegerValue;
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override bool Equals(object obj) => obj is ElementId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public override string ToString() => IntegerValue.ToString();
    }

    public class Category
    {
        internal Category(BuiltInCategory category, string name)
        {
            Id = new ElementId(category);
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.GetCategory(categoryId);
    }

    public class Element
    {
        internal readonly List<Parameter> Parameters = new List<Parameter>();
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private string _name = string.Empty;
        internal ElementId TypeId = ElementId.InvalidElementId;
        internal bool Deleted;

        internal Element(Document document, BuiltInCategory? category = null)
        {
            Document = document;
            if (category.HasValue)
                Category = document.GetCategory(category.Value);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public bool IsValidObject => !Deleted;
        public Category Category { get; internal set; }
        public virtual Location Location => null;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;

        // Instances are named after their type, as in Revit.
        public virtual string Name
        {
            get => TypeId != ElementId.InvalidElementId && Document.GetElement(TypeId) is ElementType type ? type.Name : _name;
            set => SetName(value);
        }

        internal void SetName(string value)
        {
            if (string.IsNullOrEmpty(value) || (value != _name && NameTaken(value)))
                throw new Exceptions.ArgumentException($"The name '{value}' is empty or already in use.");
            var old = _name;
            Document.Modify(this, () => _name = old);
            _name = value;
        }

        internal void InitName(string value) => _name = value;

        // Whether another element of the same kind (same family for types) already has the name.
        internal virtual bool NameTaken(string name) => false;

        public ElementId GetTypeId() => TypeId;

        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            var old = TypeId;
            Document.Modify(this, () => TypeId = old);
            TypeId = typeId;
            return Id;
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        public Parameter get_Parameter(Guid guid) => Parameters.FirstOrDefault(p => p.Guid == guid);
        public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetOrderedParameters() => Parameters.ToList();

        public virtual GeometryElement get_Geometry(Options options) => new GeometryElement(new List<GeometryObject>());
        public bool IsHidden(View view) => view.HiddenIds.Contains(Id);
        public bool CanBeHidden(View view) => !(this is ElementType) && Location != null;

        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var e) ? new Entity(e) : new Entity();

        public void SetEntity(Entity entity)
        {
            var guid = entity.Schema.GUID;
            _entities.TryGetValue(guid, out var old);
            Document.Modify(this, () => PutEntity(guid, old));
            _entities[guid] = new Entity(entity);
        }

        private void PutEntity(Guid guid, Entity entity)
        {
            if (entity == null)
                _entities.Remove(guid);
            else
                _entities[guid] = entity;
        }

        internal Parameter AddParameter(Definition definition, StorageType storageType, object value, bool readOnly = false, Guid guid = default)
        {
            var p = new Parameter(this, definition, storageType, value, readOnly, guid);
            Parameters.Add(p);
            return p;
        }

        internal Parameter AddBuiltIn(BuiltInParameter bip, StorageType storageType, object value, string name = null, bool readOnly = false) =>
            AddParameter(new InternalDefinition(bip, name), storageType, value, readOnly);

        // Copies the values (and the entities) of this element onto a fresh element of the same kind.
        internal void CopyDataTo(Element target)
        {
            target._name = _name;
            target.TypeId = TypeId;
            target.LevelId = LevelId;
            target.Category = Category;
            foreach (var p in Parameters)
            {
                var q = target.Parameters.FirstOrDefault(x => x.SameDefinition(p));
                if (q == null)
                    target.Parameters.Add(p.CloneFor(target));
                else if (q.Getter == null)
                    q.RawValue = p.RawValue;
            }
            foreach (var kv in _entities)
                target._entities[kv.Key] = new Entity(kv.Value);
        }

        // Moves the element's geometry by a rigid transform (move, rotate, copy).
        internal virtual void ApplyTransform(Transform transform) { }

        internal virtual Action GeometryUndo() => () => { };

        internal void TransformBy(Transform transform)
        {
            Document.Modify(this, GeometryUndo());
            ApplyTransform(transform);
        }

        internal virtual Transform ConnectorFrame(int id) => null;

        internal virtual bool DependsOn(Element other) => TypeId == other.Id;

        internal virtual IEnumerable<Connector> AllConnectors => Enumerable.Empty<Connector>();

        // A fresh element of the same kind with the same data, not yet added to a document.
        internal virtual Element CreateCopy() => throw new Exceptions.InvalidOperationException("This element cannot be copied.");
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, BuiltInCategory? category) : base(document, category) { }
        public virtual string FamilyName => string.Empty;

        internal override bool NameTaken(string name) =>
            Document.Elements.OfType<ElementType>().Any(t => t != this && t.GetType() == GetType() && t.FamilyName == FamilyName && t.Name == name);

        public ElementType Duplicate(string name)
        {
            if (NameTaken(name))
                throw new Exceptions.ArgumentException($"The name '{name}' is already in use.");
            var copy = (ElementType)CreateCopy();
            CopyDataTo(copy);
            copy.InitName(name);
            Document.AddElement(copy);
            return copy;
        }
    }

    public class Instance : Element
    {
        internal Instance(Document document, BuiltInCategory? category) : base(document, category) { }
    }

    public class HostObject : Element
    {
        internal HostObject(Document document, BuiltInCategory? category) : base(document, category) { }
    }

    public class Group : Element
    {
        internal Group(Document document) : base(document) { }
    }

    public class GraphicsStyle : Element
    {
        internal GraphicsStyle(Document document) : base(document) { }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, BuiltInCategory.OST_ProjectInformation) { }
    }

    public class Level : Element
    {
        internal Level(Document document, double elevation) : base(document, BuiltInCategory.OST_Levels)
        {
            Elevation = elevation;
        }

        public double Elevation { get; }
        public double ProjectElevation => Elevation;
    }

    public class ParameterElement : Element
    {
        internal ParameterElement(Document document) : base(document) { }
    }

    public class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(Document document, Guid guid, string name) : base(document)
        {
            GuidValue = guid;
            InitName(name);
        }

        public Guid GuidValue { get; }
    }

    public class ElementSet : System.Collections.IEnumerable
    {
        private readonly List<Element> _items = new List<Element>();
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class CategorySet : System.Collections.IEnumerable
    {
        private readonly List<Category> _items = new List<Category>();
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
