// Stand-in for the Revit host (not Revit itself): parameters and their definitions.
namespace Autodesk.Revit.DB
{
    public enum StorageType
    {
        None = 0,
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4
    }

    public abstract class Definition
    {
        public string Name { get; internal set; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(BuiltInParameter bip, string name = null)
        {
            BuiltInParameter = bip;
            // Built-in parameters are named here by the enum member's text; Revit gives their
            // definitions the display name shown in the user interface, so name comparisons
            // against Revit's names will not match.
            Name = name ?? bip.ToString();
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(Guid guid, string name, bool hideWhenNoValue)
        {
            GUID = guid;
            Name = name;
            HideWhenNoValue = hideWhenNoValue;
        }

        public Guid GUID { get; }
        public bool HideWhenNoValue { get; }
    }

    public class Parameter
    {
        // Computed parameters (e.g. a curve's length) read through Getter; Setter (if any) runs after a value is stored.
        internal Func<object> Getter;
        internal Action Setter;
        internal object RawValue;

        internal Parameter(Element element, Definition definition, StorageType storageType, object value, bool readOnly, Guid guid)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            RawValue = value;
            IsReadOnly = readOnly;
            Guid = guid;
        }

        internal Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public bool IsShared => Guid != Guid.Empty;
        internal Guid Guid { get; }
        private object Value => Getter != null ? Getter() : RawValue;
        public bool HasValue => Value != null;

        public double AsDouble() => Value is double d ? d : Value is int i ? i : 0;
        public int AsInteger() => Value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;

        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        public bool ClearValue()
        {
            if (IsReadOnly || !IsShared)
                throw new Exceptions.InvalidOperationException("The parameter value cannot be cleared.");
            return Put(null);
        }

        private bool Store(StorageType type, object value)
        {
            if (IsReadOnly)
                throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            if (type != StorageType)
                return false;
            return Put(value);
        }

        private bool Put(object value)
        {
            var old = RawValue;
            Element.Document.Modify(Element, () =>
            {
                RawValue = old;
                Setter?.Invoke();
            });
            RawValue = value;
            Setter?.Invoke();
            return true;
        }

        internal bool SameDefinition(Parameter other) =>
            Guid != Guid.Empty ? Guid == other.Guid
            : Definition is InternalDefinition a && other.Definition is InternalDefinition b && a.BuiltInParameter != BuiltInParameter.INVALID
                ? a.BuiltInParameter == b.BuiltInParameter
                : Definition.Name == other.Definition.Name;

        internal Parameter CloneFor(Element target) => new Parameter(target, Definition, StorageType, RawValue, IsReadOnly, Guid);
    }
}
