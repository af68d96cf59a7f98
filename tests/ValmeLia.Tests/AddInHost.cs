/*
 * Starts the add-in inside the test process and gives tests helpers that run its commands and
 * build a cable tray model. Start clears the static TaskDialog lists, runs OnStartup, creates one
 * metric project document, and wraps it in a UIDocument and a UIApplication that has it as the
 * active document. The container-taking OnStartup override fills the container and keeps it in
 * Container. Resolve, Run, FirstType, CreateSystem and DrawRun all use that container and
 * document, so Start has to run first. Every test shares the static TaskDialog lists, which is why
 * the assembly attribute turns off parallel test runs.
 */
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Abstractions.V9;
using Onbox.Core.V9;
using Onbox.Revit.V9;
using Onbox.Revit.V9.Applications;
using Onbox.Revit.V9.Commands;
using Onbox.Revit.V9.ExtensibleStorage;
using ValmeLia.Core.Abstractions;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.Core.Models;
using ValmeLia.Core.Services;
using ValmeLia.DB.Abstractions;
using ValmeLia.DB.Services;
using ValmeLia.UIApp;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.ContainerExtensions;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValmeLia.Tests
{
    /// <summary>
    /// Starts the add-in's container on a stand-in UIControlledApplication with the registrations
    /// App.OnStartup makes, leaving out only the WPF views pipeline (MvcContainerPipeline) and the
    /// ribbon, which need WPF. Commands then run on one new project document.
    /// </summary>
    [ContainerProvider("97A6FA02-A8DA-4D38-9ACD-397C4D643737")]
    public class AddInHost : RevitApp
    {
        public IContainer Container { get; private set; }
        public Document Document { get; private set; }
        public UIDocument UIDocument { get; private set; }
        public UIApplication UIApplication { get; private set; }

        public static AddInHost Start()
        {
            // The lists are static. Clearing them lets a test use Assert.Single on the dialogs
            // that only it showed.
            TaskDialog.Answers.Clear();
            TaskDialog.Shown.Clear();
            var application = new Application();
            var host = new AddInHost();
            host.OnStartup(new UIControlledApplication(new ControlledApplication(application)));
            // Created after startup. Every helper below works on this one document.
            host.Document = application.NewProjectDocument(UnitSystem.Metric);
            host.UIDocument = new UIDocument(host.Document);
            // With an active document set, commands and availability checks see an open project.
            // AppTests uses this as its in-project case.
            host.UIApplication = new UIApplication(application) { ActiveUIDocument = host.UIDocument };
            return host;
        }

        public override Result OnStartup(IContainer container, UIControlledApplication uiApp)
        {
            Container = container;
            // Services that take an Assembly receive the add-in's UI assembly, not the test
            // assembly.
            container.AddSingleton<UIControlledApplication>(uiApp);
            container.AddSingleton<Assembly>(typeof(App).Assembly);
            container.AddSingleton<HelpPageDataProvider>();
            container.AddOnboxCore();
            container.AddFileLogging();
            container.AddSharedParameters();
            container.AddTraversalTree();
            container.AddBOM();
            container.AddTransient<IFamilyLoaderService, FamilyLoaderService>();
            container.AddTransient<IUserService, UserService>();
            container.AddTransient<IRunSettingsFactory, RunSettingsFactory>();
            container.AddTransient<ITypeCatalogueService, TypeCatalogueService>();
            container.AddTransient<IDrawingService, DrawingService>();
            container.AddTransient<ITraversalTree, TraversalTree>();
            container.AddTransient<ISplittingService, SplittingService>();
            container.AddTransient<IConversionService, ConversionService>();
            container.AddTransient<ICommandTemplates, CommandTemplates>();
            container.AddTransient<IMailingService, MailingService>();
            container.AddTransient<IEnumerateService, EnumerateService>();
            container.AddTransient<IOverwriteService, OverwriteService>();
            container.AddTransient<IFlipService, FlipService>();
            // Singletons keep their state between resolves. CatalogueTests depends on this,
            // because the filtering service and the data provider it resolves must share the same
            // filtered type list.
            container.AddSingleton<ValmeLia.UIApp.Abstractions.IMessageService, MessageService>();
            container.AddSingleton<IMessageFactory, MessageFactory>();
            container.AddSingleton<IRunSettingsFilteringService, RunSettingsFilteringService>();
            container.AddSingleton<IRunSettingsUIService, RunSettingsUIService>();
            container.AddSingleton<IRunSettingsDataProviderService, RunSettingsDataProviderService>();
            container.AddSingleton<IValidationService, ValidationService>();
            container.AddSingleton<ICableManagementSystemFactory, CableManagementSystemFactory>();
            container.AddSingleton<ISelectionService, SelectionService>();
            container.AddSingleton<ICollectorService, CollectorService>();
            container.AddSingleton<ILocalizationService<LocalizationKey>, LocalizationService<LocalizationKey>>();
            container.Pipe<ValmeLia.UIApp.ContainerPipelines.ShowErrorMessagePipeline>();
            // Three JSON storage schemas, each with its own Guid from AppConfig. Build runs after
            // all of them are configured.
            container
                .CreateExtensibleStorageBuilder()
                .ConfigureJsonStorage<BrarorenProjectExtensions>(config => Configure(config, AppConfig.BrarorenProjectExtensionsGuid, "BrarorenProjectExtensions"))
                .ConfigureJsonStorage<ValmeLiaSystemDataExtensions>(config => Configure(config, AppConfig.ValmeLiaSystemDataExtensionsGuid, "ValmeLiaSystemDataExtensions"))
                .ConfigureJsonStorage<ValmeLiaFittingDataExtensions>(config => Configure(config, AppConfig.ValmeLiaFittingDataExtensionsGuid, "ValmeLiaFittingDataExtensions"))
                .Build();
            // As App.OnStartup does before any command runs.
            container.Resolve<IRunSettingsDataProviderService>().InitializeAndLoadRunSettingsData();
            return Result.Succeeded;
        }

        public override Result OnShutdown(IContainerResolver container, UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// The three schemas differ only in Guid and name. Access levels and vendor id are the same
        /// for all of them.
        /// </summary>
        private static void Configure(JsonStorageConfiguration config, Guid schemaGuid, string schemaName)
        {
            config.WriteAccessLevel = AccessLevel.Public;
            config.ReadAccessLevel = AccessLevel.Public;
            config.SchemaGuid = schemaGuid;
            config.SchemaName = schemaName;
            config.VendorId = "com.braroren";
        }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>Runs a command through its own Execute, as Revit does on a ribbon click.</summary>
        public Result Run<TCommand>() where TCommand : RevitAppCommand<App>, new()
        {
            // Only needed for the ref argument. Whatever the command writes into it is dropped.
            var message = string.Empty;
            // Calls the Execute overload that takes the container directly. The command data
            // carries only the application, and the element set is empty.
            return new TCommand().Execute(Container, new ExternalCommandData { Application = UIApplication }, ref message, new ElementSet());
        }

        /// <summary>
        /// The first catalogue type of the shipped range with the default country selected, as
        /// the run settings panel gives it.
        /// </summary>
        public TypeDefinition FirstType()
        {
            var dataProvider = Resolve<IRunSettingsDataProviderService>();
            // First throws if startup loaded no types. The shipped range gives five.
            var type = dataProvider.AllTypes.First();
            // Throws if no country is named "Germany". In CatalogueTests, Germany keeps all five
            // shipped types.
            type.SelectedCountry = dataProvider.GetCountries().First(c => c.Name == "Germany");
            return type;
        }

        /// <summary>Creates the add-in's cable tray system for a type, as Draw run does.</summary>
        public CableTrayType CreateSystem(TypeDefinition definition)
        {
            // Filled in by the commit lambda and returned after the commit. The factory's out
            // value is discarded.
            CableTrayType type = null;
            TransactionManager.Modify(Document, settings => settings.Transaction.SetName("Create system"))
                .Commit((doc, transaction) => type = Resolve<ICableManagementSystemFactory>().CreateSystem(doc, definition, out _));
            return type;
        }

        /// <summary>
        /// Draws cable trays of a type through the points (in millimetres), joined by elbows at
        /// the corners, as the user does with Revit's cable tray tool.
        /// </summary>
        public List<CableTray> DrawRun(CableTrayType type, TypeDefinition definition, params XYZ[] pointsMm)
        {
            var trays = new List<CableTray>();
            TransactionManager.Modify(Document, settings => settings.Transaction.SetName("Draw run")).Commit((doc, _) =>
            {
                // Trays go on the document's first level. First throws if the document has none.
                var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
                // n points give n−1 trays. With fewer than two points the list is empty.
                for (var i = 0; i + 1 < pointsMm.Length; i++)
                {
                    // Revit works in feet, so millimetres are divided by 304.8. For example,
                    // XYZ(3048, 0, 0) becomes (10, 0, 0).
                    var tray = CableTray.Create(doc, type.Id, pointsMm[i] / 304.8, pointsMm[i + 1] / 304.8, level.Id);
                    // Width and height come from the catalogue type in millimetres. A width of 200
                    // mm becomes about 0.656 ft.
                    tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(definition.Width / 304.8);
                    tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(definition.Height / 304.8);
                    // From the second tray on, connector 1 of the previous tray is joined to
                    // connector 0 of the new one. Three points give two trays and one elbow.
                    if (trays.Count > 0)
                        doc.Create.NewElbowFitting(trays.Last().ConnectorManager.Lookup(1), tray.ConnectorManager.Lookup(0));
                    trays.Add(tray);
                }
            });
            return trays;
        }
    }
}
