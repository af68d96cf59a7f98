/*
 * Starts the add-in inside Revit and cleans up when Revit closes. At startup it loads the embedded
 * library assemblies, builds the dependency container and caches four services in fields. It then
 * loads run-settings data, builds the ValmeLia ribbon tab with its command panels, wires events
 * and checks for updates. OnStartup fixes this order because panel creation reads localized
 * tooltips from a cached service, and the combo boxes read data loaded just before them. A
 * temporary AssemblyResolve handler covers only the span of startup. On shutdown it deletes the
 * temp folder.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using ValmeLia.Core.Abstractions;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.Core.Models;
using ValmeLia.Core.Services;
using ValmeLia.Core.Utils;
using ValmeLia.DB.Abstractions;
using ValmeLia.DB.Services;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.ContainerExtensions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Revit.Commands.Availability;
using ValmeLia.UIApp.Revit.Commands.BOM;
using ValmeLia.UIApp.Revit.Commands.Components;
using ValmeLia.UIApp.Revit.Commands.Help;
using ValmeLia.UIApp.Revit.Commands.Modify.Convert;
using ValmeLia.UIApp.Revit.Commands.Modify.Draw;
using ValmeLia.UIApp.Revit.Commands.Modify.Flip;
using ValmeLia.UIApp.Revit.Commands.Modify.Revert;
using ValmeLia.UIApp.Revit.Commands.Modify.Split;
using ValmeLia.UIApp.Revit.Commands.Modify.Unsplit;
using ValmeLia.UIApp.Revit.Commands.Templates;
using ValmeLia.UIApp.Services;
using Nice3point.Revit.Extensions;
using Onbox.Core.V9;
using Onbox.Revit.V9;
using Onbox.Revit.V9.Applications;
using Onbox.Revit.V9.ExtensibleStorage;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Container = Onbox.Abstractions.V9.IContainer;

namespace ValmeLia.UIApp
{
    /// <summary>
    /// The RevitApp base from the Onbox library calls OnStartup with a container and OnShutdown
    /// with a resolver. The attribute carries the identifier string for that container.
    /// </summary>
    [ContainerProvider("97A6FA02-A8DA-4D38-9ACD-397C4D643737")]
    public class App : RevitApp
    {
        /// <summary>
        /// The four cached services are resolved only at the end of
        /// RegisterAndResolveContainerServices and are null until then, so every method that uses
        /// them must run after that call. This one builds the run-settings panel, combo boxes and
        /// region panel, and subscribes its own handlers.
        /// </summary>
        private IRunSettingsUIService _uiService;
        /// <summary>
        /// Loads run-settings data. Its AllTypes list feeds the combo boxes, so loading must come
        /// before InitializeComboBoxes.
        /// </summary>
        private IRunSettingsDataProviderService _dataProviderService;
        /// <summary>
        /// Supplies every ribbon tooltip and long description by LocalizationKey, so
        /// InitializeCommandPanels needs it resolved first.
        /// </summary>
        private ILocalizationService<LocalizationKey> _localizationService;
        /// <summary>
        /// Qualified with Services. so the UIApp services interface is used, matching the one
        /// registered as transient and resolved into this field.
        /// </summary>
        private Services.IUpdateService _updateService;
        /// <summary>
        /// Kept so CreateExtensibleStorageBuilder can reach the container after
        /// RegisterAndResolveContainerServices stores it.
        /// </summary>
        private Container _container;

        public override Result OnStartup(Container container, UIControlledApplication uiApp)
        {
            // Runs before anything touches types from the embedded libraries. Once those
            // assemblies are loaded, ResolveAssembly can find them by name and version among the
            // AppDomain's loaded assemblies.
            InitLoadCosturaAssemblies();
            
            // The handler covers assembly lookups that fail during the rest of startup. It is
            // detached again just before returning.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            // Stored before any service is created, so anything built afterwards that reads
            // AppConfig.UserLanguage sees Revit's UI language.
            AppConfig.UserLanguage = uiApp.ControlledApplication.Language.GetLanguage();
            // The tab must exist before panels are created on it, since Revit throws when a panel
            // names a tab that does not exist.
            uiApp.CreateRibbonTab("ValmeLia");
            
            // Registers every service and fills the four cached fields; each call below depends on
            // them.
            RegisterAndResolveContainerServices(container, uiApp);
            // Data must be loaded here so AllTypes is filled when the combo boxes are initialized
            // below.
            _dataProviderService.InitializeAndLoadRunSettingsData();
            _uiService.InitializeRunSettingsPanelUI();
            _uiService.InitializeComboBoxes(_dataProviderService.AllTypes);
            // Builds the command panels using the localization service cached by the registration
            // step.
            InitializeCommandPanels(uiApp);
            _uiService.InitializeRegionPanelUI();
            // Subscribes both the UI service and the document handlers, after all ribbon controls
            // exist.
            SubscribeToEvents(uiApp);

            // Refreshes the run-settings controls once, passing null, after the events are wired.
            _uiService.RunSettingsRefresh(null);
            // global:: is needed because, inside ValmeLia.UIApp, the name Revit would bind to the
            // ValmeLia.UIApp.Revit namespace. The call is made within OnStartup, where the Revit
            // API context that Revit.Async needs for initialization is available.
            global::Revit.Async.RevitTask.Initialize(uiApp);
            
            // The update check runs before the first-run-after-update check, and both run after
            // the ribbon is built.
            CheckForUpdates();
            _updateService.CheckIsFirstRunAfterUpdate();

            // Detaches ResolveAssembly once every startup step has run. Assemblies it or
            // InitLoadCosturaAssemblies loaded stay loaded in the AppDomain.
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;

            return Result.Succeeded;
        }

        /// <summary>
        /// Delegates to the cached update service, which must be resolved before this runs.
        /// </summary>
        private void CheckForUpdates()
        {
            _updateService.CheckForUpdate();
        }

        /// <summary>
        /// Wires the UI service's own handlers, then the document opened and closed handlers on the
        /// controlled application.
        /// </summary>
        private void SubscribeToEvents(UIControlledApplication uiApp)
        {
            _uiService.SubscribeToEvents();
            // These events are raised by the controlled application for every document opened or
            // closed in the session.
            uiApp.ControlledApplication.DocumentOpened += OnDocumentOpened;
            uiApp.ControlledApplication.DocumentClosed += OnDocumentClosed;
        }

        /// <summary>
        /// Loads an icon pair per resource key, then creates eight panels on the ValmeLia tab.
        /// These are Drawing options (one full-size button plus a stack), six further stacked
        /// panels, and a Help panel holding a pull-down. Each command button names its command
        /// class by full type name and this assembly's path, so Revit loads the command from this
        /// DLL. Modify and BOM buttons use AvailableWhenNotEditingRunConfiguration, and help items
        /// use AvailableOnProject. Must run after the localization service is resolved and after
        /// the tab exists.
        /// </summary>
        public void InitializeCommandPanels(UIControlledApplication uiApp)
        {
            // Its Location is the assembly path every PushButtonData needs, and it is the source
            // of the embedded icon resources.
            var executingAssembly = Assembly.GetExecutingAssembly();

            // Each call fills a small and a large image for one resource key; the small one is
            // assigned to Image and the large one to LargeImage.
            ImageUtils.GetRevitImagesFromEmbeddedResources ("HGLogo", executingAssembly, out var HGLogoSmall, out var HGLogoLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Draw-Run", executingAssembly, out var DrawRunSmall, out var DrawRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Add-T-Joint", executingAssembly, out var AddTJointSmall, out var AddTJointLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Add-End-Cover", executingAssembly, out var AddEndCoverSmall, out var AddEndCoverLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Flip-T", executingAssembly, out var FlipTSmall, out var FlipTLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Split-Run", executingAssembly, out var SplitRunSmall, out var SplitRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Split-Section", executingAssembly, out var SplitSectionSmall, out var SplitSectionLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Split-Element", executingAssembly, out var SplitElementSmall, out var SplitElementLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Join-Run", executingAssembly, out var JoinRunSmall, out var JoinRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Join-Section", executingAssembly, out var JoinSectionSmall, out var JoinSectionLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Convert-Run", executingAssembly, out var ConvertRunSmall, out var ConvertRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Convert-Section", executingAssembly, out var ConvertSectionSmall, out var ConvertSectionLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Convert-Element", executingAssembly, out var ConvertElementSmall, out var ConvertElementLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Revert-Run", executingAssembly, out var RevertRunSmall, out var RevertRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Revert-Section", executingAssembly, out var RevertSectionSmall, out var RevertSectionLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Revert-Element", executingAssembly, out var RevertElementSmall, out var RevertElementLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Flip-Run", executingAssembly, out var FlipRunSmall, out var FlipRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Flip-Section", executingAssembly, out var FlipSectionSmall, out var FlipSectionLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Flip-Element", executingAssembly, out var FlipElementSmall, out var FlipElementLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Order", executingAssembly, out var OrderSmall, out var OrderLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Installation", executingAssembly, out var InstallationSmall, out var InstallationLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Enumerate-Run", executingAssembly, out var EnumerateRunSmall, out var EnumerateRunLarge);
            ImageUtils.GetRevitImagesFromEmbeddedResources ("Settings-Icon", executingAssembly, out var SettingsIconSmall, out var SettingsIconLarge);
            
            // The first argument must match the tab name created in OnStartup.
            var drawPanel = uiApp.CreateRibbonPanel ("ValmeLia", "Drawing options");
            // The generic Nice3point extension creates the button bound to DrawRunCommand. It is
            // added on its own rather than in a stack, so it shows at full size.
            var drawRunButton = drawPanel.AddPushButton<DrawRunCommand>("Draw run");
            drawRunButton.Image = DrawRunSmall;
            drawRunButton.LargeImage = DrawRunLarge;
            drawRunButton.ToolTip = _localizationService.Get(LocalizationKey.DrawRunCommandToolTip);
            // Revit instantiates this availability class by its full name to decide when the
            // button is enabled; the same class gates every drawing, modify and BOM command.
            drawRunButton.AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName;

            // Only data is built here. The button appears once the data is passed to
            // AddStackedItems, where the three entries share one column as small buttons.
            PushButtonData pbdTJoint = new PushButtonData("addTJointBtnData", "Add T-joint", executingAssembly.Location, typeof(TeeCommand).FullName)
            {
                Image = AddTJointSmall,
                LargeImage = AddTJointLarge,
                ToolTip = _localizationService.Get(LocalizationKey.AddTJointCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };

            PushButtonData pbdFlipT = new PushButtonData("drawRunBtnData", "Flip T", executingAssembly.Location, typeof(FlipTCommand).FullName)
            {
                Image = FlipTSmall,
                LargeImage = FlipTLarge,
                ToolTip = _localizationService.Get(LocalizationKey.FlipTeeCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData pbdAddEndCap = new PushButtonData("addEndCapBtnData", "Add end-cover", executingAssembly.Location, typeof(EndCapCommand).FullName)
            {
                Image = AddEndCoverSmall,
                LargeImage = AddEndCoverLarge,
                ToolTip = _localizationService.Get(LocalizationKey.AddEndCapCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            // Revit stacks two or three items, placed top to bottom in the order given.
            drawPanel.AddStackedItems(pbdTJoint, pbdFlipT, pbdAddEndCap);
            
            // Split command panel
            var splitPanel = uiApp.CreateRibbonPanel("ValmeLia", "Split options");
            // Split buttons also set LongDescription, which Revit shows when the tooltip expands.
            PushButtonData splitRunPb = new PushButtonData("splitRunButtonData", "Split run", executingAssembly.Location, typeof(SplitRunCommand).FullName)
            {
                Image = SplitRunSmall,
                LargeImage = SplitRunLarge,
                ToolTip = _localizationService.Get(LocalizationKey.SplitRunCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.SplitRunCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData splitSectionPb = new PushButtonData("splitSectionButtonData", "Split section", executingAssembly.Location, typeof(SplitSectionCommand).FullName)
            {
                Image = SplitSectionSmall,
                LargeImage = SplitSectionLarge,
                ToolTip = _localizationService.Get(LocalizationKey.SplitSectionCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.SplitSectionCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData splitElementPb = new PushButtonData("splitElementButtonData", "Split element", executingAssembly.Location, typeof(SplitElementCommand).FullName)
            {
                Image = SplitElementSmall,
                LargeImage = SplitElementLarge,
                ToolTip = _localizationService.Get(LocalizationKey.SplitElementCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.SplitElementCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            splitPanel.AddStackedItems(splitRunPb, splitSectionPb, splitElementPb);
            
            // Unsplit command panel
            var unsplitPanel = uiApp.CreateRibbonPanel("ValmeLia", "Unsplit options");
            
            // The Join-Run and Join-Section icons are used for the unsplit commands.
            PushButtonData unSplitRunPb = new PushButtonData("unsplitRunButtonData", "Unsplit run", executingAssembly.Location, typeof(UnsplitRunCommand).FullName)
            {
                Image = JoinRunSmall,
                LargeImage = JoinRunLarge,
                ToolTip = _localizationService.Get(LocalizationKey.UnSplitRunCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData unsplitSectionPb = new PushButtonData("unsplitSectionButtonData", "Unsplit section", executingAssembly.Location, typeof(UnsplitSectionCommand).FullName)
            {
                Image = JoinSectionSmall,
                LargeImage = JoinSectionLarge,
                ToolTip = _localizationService.Get(LocalizationKey.UnSplitSectionCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            // Only two items here, the smallest stack Revit accepts.
            unsplitPanel.AddStackedItems(unSplitRunPb, unsplitSectionPb);
            
            // Convert command panel
            var convertPanel = uiApp.CreateRibbonPanel("ValmeLia", "Convert options");
            
            // Convert run has a long description; convert section and convert element have only a
            // short tooltip.
            PushButtonData convertRunPb = new PushButtonData("convertRunButtonData", "Convert run", executingAssembly.Location, typeof(ConvertRunCommand).FullName)
            {
                Image = ConvertRunSmall,
                LargeImage = ConvertRunLarge,
                ToolTip = _localizationService.Get(LocalizationKey.ConvertRunCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.ConvertRunCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData convertSectionPb = new PushButtonData("converSectionButtonData", "Convert section", executingAssembly.Location, typeof(ConvertSectionCommand).FullName)
            {
                Image = ConvertSectionSmall,
                LargeImage = ConvertSectionLarge,
                ToolTip = _localizationService.Get(LocalizationKey.ConvertSectionCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            // The element-level command class is ConvertSingleCommand; the revert and flip element
            // buttons use the same Single naming.
            PushButtonData convertElementPb = new PushButtonData("convertElementButtonData", "Convert element", executingAssembly.Location, typeof(ConvertSingleCommand).FullName)
            {
                Image = ConvertElementSmall,
                LargeImage = ConvertElementLarge,
                ToolTip = _localizationService.Get(LocalizationKey.ConvertElementCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            convertPanel.AddStackedItems(convertRunPb, convertSectionPb, convertElementPb);
            
            // Revert command panel
            var revertPanel = uiApp.CreateRibbonPanel("ValmeLia", "Revert options");
            
            // None of the revert buttons sets LongDescription, so their tooltips have no expanded
            // part.
            PushButtonData revertRunPb = new PushButtonData("revertRunButtonData", "Revert run", executingAssembly.Location, typeof(RevertRunCommand).FullName)
            {
                Image = RevertRunSmall,
                LargeImage = RevertRunLarge,
                ToolTip = _localizationService.Get(LocalizationKey.RevertRunCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData revertSectionPb = new PushButtonData("revertSectionButtonData", "Revert section", executingAssembly.Location, typeof(RevertSectionCommand).FullName)
            {
                Image = RevertSectionSmall,
                LargeImage = RevertSectionLarge,
                ToolTip = _localizationService.Get(LocalizationKey.RevertSectionCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData revertElementPb = new PushButtonData("revertElementButtonData", "Revert element", executingAssembly.Location, typeof(RevertSingleCommand).FullName)
            {
                Image = RevertElementSmall,
                LargeImage = RevertElementLarge,
                ToolTip = _localizationService.Get(LocalizationKey.RevertElementCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            revertPanel.AddStackedItems(revertRunPb, revertSectionPb, revertElementPb);
            
            // Flip command panel
            var flipPanel = uiApp.CreateRibbonPanel("ValmeLia", "Flip options");
            
            // Run and section flips carry long descriptions; the element flip has only a short
            // tooltip.
            PushButtonData flipRunPb = new PushButtonData("flipRunButtonData", "Flip run", executingAssembly.Location, typeof(FlipRunCommand).FullName)
            {
                Image = FlipRunSmall,
                LargeImage = FlipRunLarge,
                ToolTip = _localizationService.Get(LocalizationKey.FlipRunCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.FlipRunCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData flipSectionPb = new PushButtonData("flipSectionButtonData", "Flip section", executingAssembly.Location, typeof(FlipSectionCommand).FullName)
            {
                Image = FlipSectionSmall,
                LargeImage = FlipSectionLarge,
                ToolTip = _localizationService.Get(LocalizationKey.FlipSectionCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.FlipSectionCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData flipElementPb = new PushButtonData("flipElementButtonData", "Flip element", executingAssembly.Location, typeof(FlipSingleCommand).FullName)
            {
                Image = FlipElementSmall,
                LargeImage = FlipElementLarge,
                ToolTip = _localizationService.Get(LocalizationKey.FlipElementCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            flipPanel.AddStackedItems(flipRunPb, flipSectionPb, flipElementPb);

            // BOM generation panel
            var bomPanel = uiApp.CreateRibbonPanel("ValmeLia", "Generate BOM");
            // Order and installation both set long descriptions and share the BOM panel with
            // Enumerate run.
            PushButtonData bomOrderPb = new PushButtonData("orderButtonData", "Order", executingAssembly.Location, typeof(BOMOrderCommand).FullName)
            {
                Image = OrderSmall,
                LargeImage = OrderLarge,
                ToolTip = _localizationService.Get(LocalizationKey.BOMOrderCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.BOMOrderCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData bomInstallationPb = new PushButtonData("installationButtonData", "Installation", executingAssembly.Location, typeof(BOMInstallationCommand).FullName)
            {
                Image = InstallationSmall,
                LargeImage = InstallationLarge,
                ToolTip = _localizationService.Get(LocalizationKey.BOMInstallationCommandToolTip),
                LongDescription = _localizationService.Get(LocalizationKey.BOMInstallationCommandExtendedToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            PushButtonData enumerateRunPb = new PushButtonData("enumerateRunBtnData", "Enumerate run", executingAssembly.Location, typeof(EnumerateCommand).FullName)
            {
                Image = EnumerateRunSmall,
                LargeImage = EnumerateRunLarge,
                ToolTip = _localizationService.Get(LocalizationKey.EnumerateRunCommandToolTip),
                AvailabilityClassName = typeof(AvailableWhenNotEditingRunConfiguration).FullName
            };
            
            bomPanel.AddStackedItems(bomOrderPb, bomInstallationPb, enumerateRunPb);
            
            // Helppanel
            var helpPanel = uiApp.CreateRibbonPanel("ValmeLia", "Help");
            
            // The pull-down carries the settings icon, and its items appear in the order they are
            // added below, Help first and About last.
            var pdHelp = helpPanel.AddPullDownButton("helpPulldownButton", "Help");
            pdHelp.Image = SettingsIconSmall;
            pdHelp.LargeImage = SettingsIconLarge;
            
            // Help-panel items use AvailableOnProject instead of the run-configuration check, and
            // none of them sets an icon or tooltip.
            var settingsButtonData = new PushButtonData("settingsButtonData", "Settings", executingAssembly.Location, typeof(SettingsCommand).FullName)
            {
                AvailabilityClassName = typeof(AvailableOnProject).FullName
            };
            
            PushButtonData aboutButtonData = new PushButtonData("aboutButtonData", "About", executingAssembly.Location, typeof(AboutCommand).FullName)
            {
                AvailabilityClassName = typeof(AvailableOnProject).FullName
            };
            
            PushButtonData improvementIdeaButtonData = new PushButtonData("improvementIdeaButtonData", "Improvement idea", executingAssembly.Location, typeof(ImprovementIdeaCommand).FullName)
            {
                AvailabilityClassName = typeof(AvailableOnProject).FullName
            };
            
            PushButtonData reportBugButtonData = new PushButtonData("reportBugButtonData", "Report bug", executingAssembly.Location, typeof(ReportBugCommand).FullName)
            {
                AvailabilityClassName = typeof(AvailableOnProject).FullName
            };
            
            PushButtonData checkForUpdatesButtonData = new PushButtonData("checkForUpdatesButtonData", "Check for updates", executingAssembly.Location, typeof(CheckForUpdatesCommand).FullName)
            {
                AvailabilityClassName = typeof(AvailableOnProject).FullName
            };
            
            PushButtonData helpButtonData = new PushButtonData("helpButtonData", "Help", executingAssembly.Location, typeof(HelpCommand).FullName)
            {
                AvailabilityClassName = typeof(AvailableOnProject).FullName
            };
            
            pdHelp.AddPushButton(helpButtonData);
            pdHelp.AddPushButton(improvementIdeaButtonData);
            pdHelp.AddPushButton(reportBugButtonData);
            pdHelp.AddPushButton(checkForUpdatesButtonData);
            pdHelp.AddPushButton(settingsButtonData);
            pdHelp.AddPushButton(aboutButtonData);
        }

        /// <summary>
        /// Registers every service, then resolves the four that startup uses directly. Singletons
        /// give one shared instance for the app's life; transients give a new instance on each
        /// resolve. All registration finishes before any Resolve, so every dependency of the
        /// resolved services is present.
        /// </summary>
        private void RegisterAndResolveContainerServices(Container container, UIControlledApplication uiApp)
        {
            _container = container;
            // The controlled application and this assembly are registered as instances, so
            // services can take them as constructor dependencies.
            _container.AddSingleton<UIControlledApplication>(uiApp);
            _container.AddSingleton<Assembly>(Assembly.GetExecutingAssembly());
            _container.AddSingleton<HelpPageDataProvider>();
            // Extension methods add grouped registrations for core services, file logging, shared
            // parameters, the traversal tree and BOM.
            _container.AddOnboxCore();
            _container.AddFileLogging();
            _container.AddSharedParameters();
            _container.AddTraversalTree();
            _container.AddBOM();
            _container.AddTransient<IFamilyLoaderService, FamilyLoaderService>();
            _container.AddTransient<IUserService, UserService>();
            _container.AddTransient<IRunSettingsFactory, RunSettingsFactory>();
            _container.AddTransient<ITypeCatalogueService, TypeCatalogueService>();
            _container.AddTransient<IDrawingService, DrawingService>();
            _container.AddTransient<ITraversalTree, TraversalTree>();
            _container.AddTransient<ISplittingService, SplittingService>();
            _container.AddTransient<IConversionService, ConversionService>();
            _container.AddTransient<ICommandTemplates, CommandTemplates>();
            _container.AddTransient<IMailingService, MailingService>();
            _container.AddTransient<IEnumerateService, EnumerateService>();
            _container.AddTransient<IOverwriteService, OverwriteService>();
            _container.AddTransient<IFlipService, FlipService>();
            _container.AddTransient<Services.IUpdateService, UpdateService>();
            _container.AddSingleton<IMessageService, MessageService>();
            _container.AddSingleton<IMessageFactory, MessageFactory>();
            _container.AddSingleton<IRunSettingsFilteringService, RunSettingsFilteringService>();
            // The run-settings UI and data provider are singletons, so the instances cached in
            // fields are the same ones other services receive.
            _container.AddSingleton<IRunSettingsUIService, RunSettingsUIService>();
            _container.AddSingleton<IRunSettingsDataProviderService, RunSettingsDataProviderService>();
            _container.AddSingleton<IValidationService, ValidationService>();
            _container.AddSingleton<ICableManagementSystemFactory, CableManagementSystemFactory>();
            _container.AddSingleton<ISelectionService, SelectionService>();
            _container.AddSingleton<ICollectorService, CollectorService>();
            _container.AddSingleton<ILocalizationService<LocalizationKey>, LocalizationService<LocalizationKey>>();
            _container.Pipe<Views.MvcContainerPipeline>();
            _container.Pipe<ContainerPipelines.ShowErrorMessagePipeline>();
            // Extensible storage is configured before any service is resolved below.
            CreateExtensibleStorageBuilder();

            // Resolved last. The first three are singletons; the update service is transient, so
            // the field holds the one instance created here.
            _uiService = container.Resolve<IRunSettingsUIService>();
            _dataProviderService = container.Resolve<IRunSettingsDataProviderService>();
            _localizationService = container.Resolve<ILocalizationService<LocalizationKey>>();
            _updateService = container.Resolve<Services.IUpdateService>();
        }

        /// <summary>
        /// Registers JSON-backed Revit extensible storage for three data types. Public read and
        /// write levels let any add-in read or change the stored entities. Each schema is
        /// identified by its GUID from AppConfig, so if a GUID were changed, data already saved
        /// under the old one would no longer be found by this schema.
        /// </summary>
        private void CreateExtensibleStorageBuilder()
        {
            _container
                .CreateExtensibleStorageBuilder()
                .ConfigureJsonStorage<BrarorenProjectExtensions>(config =>
                {
                    config.WriteAccessLevel = AccessLevel.Public;
                    config.ReadAccessLevel = AccessLevel.Public;
                    config.SchemaGuid = AppConfig.BrarorenProjectExtensionsGuid;
                    config.SchemaName = "BrarorenProjectExtensions";
                    config.VendorId = "com.braroren";
                })
                .ConfigureJsonStorage<ValmeLiaSystemDataExtensions>(config =>
                {
                    config.WriteAccessLevel = AccessLevel.Public;
                    config.ReadAccessLevel = AccessLevel.Public;
                    config.SchemaGuid = AppConfig.ValmeLiaSystemDataExtensionsGuid;
                    config.SchemaName = "ValmeLiaSystemDataExtensions";
                    config.VendorId = "com.braroren";
                })
                .ConfigureJsonStorage<ValmeLiaFittingDataExtensions>(config =>
                {
                    config.WriteAccessLevel = AccessLevel.Public;
                    config.ReadAccessLevel = AccessLevel.Public;
                    config.SchemaGuid = AppConfig.ValmeLiaFittingDataExtensionsGuid;
                    config.SchemaName = "ValmeLiaFittingDataExtensions";
                    config.VendorId = "com.braroren";
                })
                .Build();
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
        }

        /// <summary>
        /// Called by the RevitApp base when Revit closes. It always reports success, even if the
        /// temp folder could not be removed.
        /// </summary>
        public override Result OnShutdown(Onbox.Abstractions.V9.IContainerResolver container, UIControlledApplication application)
        {
            CleanTempFolder();
            return Result.Succeeded;
        }

        /// <summary>
        /// Deletes AppConfig.TempDirPath recursively with all its contents. Any exception, such as
        /// one from a file still held open, is caught and ignored so shutdown is not interrupted,
        /// and the folder may then remain.
        /// </summary>
        private void CleanTempFolder()
        {
            try
            {
                if (Directory.Exists(AppConfig.TempDirPath))
                {
                    Directory.Delete(AppConfig.TempDirPath, true);
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Eagerly loads every manifest resource whose name contains both ".dll" and "costura".
        /// Names that also contain "compressed" are inflated by DecompressStreamAndLoad; the others
        /// are read as raw bytes. For example, costura.sample.dll.compressed is inflated,
        /// costura.sample.dll is loaded directly, and costura.sample.pdb is skipped because it
        /// lacks ".dll". This method is static and runs first in OnStartup, before the resolve
        /// handler is attached.
        /// </summary>
        static void InitLoadCosturaAssemblies()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            foreach (var resource in executingAssembly.GetManifestResourceNames())
            {
                // Contains compares case-sensitively, so a resource whose name uses capitals for
                // these parts does not match.
                if (resource.Contains(".dll") && resource.Contains("costura"))
                {
                    using (var stream = executingAssembly.GetManifestResourceStream(resource))
                    {
                        // The compressed check comes before the null check because
                        // DecompressStreamAndLoad itself returns null on a null or empty stream.
                        // Its returned assembly is discarded, since loading it into the AppDomain
                        // is the effect needed.
                        if (resource.Contains("compressed"))
                        {
                            DecompressStreamAndLoad(stream);
                            continue;
                        }
                        
                        if (stream is null)
                            continue;
                        
                        // Reads the resource into a buffer sized to the stream length and loads it
                        // from bytes, so the loaded assembly has no file location.
                        var assemblyData = new byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        Assembly.Load(assemblyData);
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles AssemblyResolve during startup. It first returns an already-loaded assembly with
        /// the same simple name and exact version. Otherwise it loads an embedded resource named by
        /// the lowercased simple name plus .dll, and returns null when no such resource exists, so
        /// the runtime reports the failure as usual.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var assemblyName = new AssemblyName(args.Name).Name;
            var version = new AssemblyName(args.Name).Version;
            
            // Check if the assembly is already loaded
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Name and version must both match. A request without a version has a null
                // Version, which matches no loaded assembly whose version is set.
                if (assembly.GetName().Name == assemblyName && assembly.GetName().Version == version)
                {
                    return assembly;
                }
            }
            
            // If the assembly is not already loaded, try to load it from the embedded resources
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // For Sample.Lib this becomes sample.lib.dll. The resource lookup compares names
            // exactly, so only a resource with that exact lowercase name is found.
            var resourceName = $"{assemblyName}.dll".ToLower();

            using (Stream stream = currentAssembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                
                return Assembly.Load(data);
            }
        }
        
        /// <summary>
        /// Inflates a raw deflate stream into memory and loads the result from bytes; null or
        /// zero-length input returns null without loading anything. Reading goes in chunks of up to
        /// 4096 bytes until Read returns 0. For instance, 10,000 inflated bytes could arrive as
        /// 4096, 4096 and 1808 before the final 0. Disposing the DeflateStream also closes the
        /// resource stream it wraps.
        /// </summary>
        private static Assembly DecompressStreamAndLoad(Stream compressedStream)
        {
            if (compressedStream == null || compressedStream.Length == 0)
                return null;

            using (DeflateStream decompressionStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
            {
                var buffSize = 4096;
                byte[] buffer = new byte[buffSize];
                
                using (MemoryStream memoryStreamTarget = new MemoryStream())
                {
                    var bytesRead = 0;
                    do
                    {
                        bytesRead = decompressionStream.Read(buffer, 0, buffSize);
                        if (bytesRead > 0)
                            memoryStreamTarget.Write(buffer, 0, bytesRead);
                    } while (bytesRead > 0);

                    return Assembly.Load(memoryStreamTarget.ToArray());
                }
            }
        }
    }
}
