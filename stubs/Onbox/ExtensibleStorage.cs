// Replacement for the Onbox library, written from the add-in's callers: JSON data kept in Revit extensible storage.
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using Onbox.Abstractions.V9;
using RevitStorage = Autodesk.Revit.DB.ExtensibleStorage;

namespace Onbox.Revit.V9.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public,
        Vendor,
        Application
    }

    public class JsonStorageConfiguration
    {
        public AccessLevel ReadAccessLevel { get; set; }
        public AccessLevel WriteAccessLevel { get; set; }
        public Guid SchemaGuid { get; set; }
        public string SchemaName { get; set; }
        public string VendorId { get; set; }
    }

    public interface IRevitJsonStorage<T> where T : class
    {
        T Load(Element element);
        void Save(Element element, T data);
    }

    // Build() registers one IRevitJsonStorage<T> singleton per configured T.
    public class ExtensibleStorageBuilder
    {
        private readonly IContainer _container;
        private readonly List<Action> _registrations = new List<Action>();

        internal ExtensibleStorageBuilder(IContainer container)
        {
            _container = container;
        }

        public ExtensibleStorageBuilder ConfigureJsonStorage<T>(Action<JsonStorageConfiguration> configure) where T : class
        {
            var configuration = new JsonStorageConfiguration();
            configure(configuration);
            _registrations.Add(() => _container.AddSingleton<IRevitJsonStorage<T>>(new RevitJsonStorage<T>(configuration)));
            return this;
        }

        public IContainer Build()
        {
            _registrations.ForEach(r => r());
            return _container;
        }
    }

    public static class ExtensibleStorageExtensions
    {
        public static ExtensibleStorageBuilder CreateExtensibleStorageBuilder(this IContainer container)
        {
            return new ExtensibleStorageBuilder(container);
        }
    }

    // One schema per configuration with a single string field holding the JSON. Load gives null
    // when nothing was saved; Save overwrites and must run inside the caller's transaction.
    internal class RevitJsonStorage<T> : IRevitJsonStorage<T> where T : class
    {
        private const string FieldName = "Storage";
        private readonly JsonStorageConfiguration _configuration;

        public RevitJsonStorage(JsonStorageConfiguration configuration)
        {
            _configuration = configuration;
        }

        public T Load(Element element)
        {
            var schema = RevitStorage.Schema.Lookup(_configuration.SchemaGuid);
            if (schema == null || element == null)
            {
                return null;
            }

            var entity = element.GetEntity(schema);
            if (entity == null || !entity.IsValid())
            {
                return null;
            }

            var json = entity.Get<string>(FieldName);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }

        public void Save(Element element, T data)
        {
            var schema = RevitStorage.Schema.Lookup(_configuration.SchemaGuid) ?? CreateSchema();
            var entity = new RevitStorage.Entity(schema);
            entity.Set(FieldName, JsonConvert.SerializeObject(data));
            element.SetEntity(entity);
        }

        private RevitStorage.Schema CreateSchema()
        {
            var builder = new RevitStorage.SchemaBuilder(_configuration.SchemaGuid);
            builder.SetReadAccessLevel(ToRevit(_configuration.ReadAccessLevel));
            builder.SetWriteAccessLevel(ToRevit(_configuration.WriteAccessLevel));
            builder.SetVendorId(_configuration.VendorId);
            builder.SetSchemaName(_configuration.SchemaName);
            builder.AddSimpleField(FieldName, typeof(string));
            return builder.Finish();
        }

        private static RevitStorage.AccessLevel ToRevit(AccessLevel level)
        {
            return level switch
            {
                AccessLevel.Public => RevitStorage.AccessLevel.Public,
                AccessLevel.Vendor => RevitStorage.AccessLevel.Vendor,
                _ => RevitStorage.AccessLevel.Application
            };
        }
    }
}

namespace Onbox.Revit.V9.ExtensibleStorage.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}
