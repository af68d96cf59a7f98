// Stand-in for the Revit host (not Revit itself): extensible storage (schemas and entities kept on elements).
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public = 1,
        Vendor = 2,
        Application = 3
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
        internal readonly Dictionary<string, Type> Fields;

        private Schema(Guid guid, string name, Dictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            Fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (Registry)
                return Registry.TryGetValue(guid, out var s) ? s : null;
        }

        internal static Schema Register(Guid guid, string name, Dictionary<string, Type> fields)
        {
            lock (Registry)
            {
                if (Registry.ContainsKey(guid))
                    throw new Exceptions.InvalidOperationException("A schema with this GUID already exists.");
                return Registry[guid] = new Schema(guid, name, fields);
            }
        }
    }

    /// <summary>
    /// Empty here; Revit's field builder offers setters for a field's documentation, units and
    /// similar settings.
    /// </summary>
    public class FieldBuilder
    {
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Type> _fields = new Dictionary<string, Type>();
        private string _name;

        public SchemaBuilder(Guid guid) { _guid = guid; }

        /// <summary>
        /// These three ignore their argument; Revit keeps the access levels and vendor id on the
        /// schema and enforces them.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel accessLevel) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel accessLevel) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            _name = schemaName;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            _fields.Add(fieldName, fieldType);
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(_guid, _name, _fields);
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema)
        {
            Schema = schema ?? throw new Exceptions.ArgumentException("schema is null.");
        }

        internal Entity(Entity source)
        {
            Schema = source.Schema;
            _values = new Dictionary<string, object>(source._values);
        }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            CheckField(fieldName, typeof(T));
            return _values.TryGetValue(fieldName, out var v) ? (T)v : default;
        }

        public void Set<T>(string fieldName, T value)
        {
            CheckField(fieldName, typeof(T));
            _values[fieldName] = value;
        }

        private void CheckField(string fieldName, Type type)
        {
            if (Schema == null)
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (!Schema.Fields.TryGetValue(fieldName, out var fieldType))
                throw new Exceptions.ArgumentException($"The schema has no field '{fieldName}'.");
            if (fieldType != type)
                throw new Exceptions.ArgumentException($"The field '{fieldName}' is of type {fieldType.Name}.");
        }
    }
}
