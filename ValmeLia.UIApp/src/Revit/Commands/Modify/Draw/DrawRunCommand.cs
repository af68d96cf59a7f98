/*
 * Lets the user draw a new cable tray run, using either the current run settings or those of a
 * picked system element. Execute resolves its services into fields and prompts for a pick.
 * Pressing Esc goes straight to CreateNewSystem with the current configuration. A picked element
 * supplies its definition, level and level offset, and the user may choose to adopt its settings.
 * CreateNewSystem builds the tray type and a temporary reference tray, selects that tray and posts
 * Revit's Cable Tray tool. A queued Idling callback later deletes the tray and reports renamed
 * families.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Views.Views.Error;
using Nice3point.Revit.Toolkit.External.Handlers;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.Modify.Draw
{
    [Transaction(TransactionMode.Manual)]
    public class DrawRunCommand : RevitAppCommand<App>
    {
        private Document _doc;
        private UIDocument _uiDoc;
        private UIApplication _app;

        //Factories
        private IRunSettingsFactory _runSettingsFactory;
        private IRunSettingsUIService _uiService;
        private ICableManagementSystemFactory _cableMngFactory;
        private IDrawingService _drawingService;

        //Services
        private IValidationService _validationService;
        private Abstractions.IMessageService _msgService;
        private IMessageFactory _msgFactory;
        private ISelectionService _selectionService;

        //View
        private ErrorView _errorView;

        //events
        private CableTray _tempCableTray;
        /// <summary>
        /// Created fresh in each Execute. CreateNewSystem raises it only after the temporary tray
        /// exists, and its callback deletes the tray held in _tempCableTray.
        /// </summary>
        private IdlingEventHandler _idlingHandler;

        public override Result Execute(
            IContainerResolver container, 
            ExternalCommandData commandData, 
            ref string message, 
            ElementSet elements)
        {
            _uiDoc = commandData.Application.ActiveUIDocument;
            _doc = _uiDoc.Document;
            _app = _uiDoc.Application;
            _idlingHandler = new();

            _runSettingsFactory = container.Resolve<IRunSettingsFactory>();
            _uiService = container.Resolve<IRunSettingsUIService>();
            _cableMngFactory = container.Resolve<ICableManagementSystemFactory>();
            _drawingService = container.Resolve<IDrawingService>();

            _validationService = container.Resolve<IValidationService>();
            _msgService = container.Resolve<Abstractions.IMessageService>();
            _msgFactory = container.Resolve<IMessageFactory>();
            _selectionService = container.Resolve<ISelectionService>();

            _errorView = container.Resolve<ErrorView>();

            // PickElement returns null when the user presses Esc, and that case starts a new run
            // rather than cancelling the command.
            Element selectedElement = _selectionService.PickElement(_uiDoc, 
                "Pick Braroren cable management element or press Esc to start new run");

            // if new system
            if (selectedElement is null)
            {
                var config = _runSettingsFactory.GetCurrentConfiguration();
                if (config is null) return Result.Failed;

                return CreateNewSystem(config);
            }

            // if existing element
            if (!_validationService.IsElementValidPartOfSystem(selectedElement))
            {
                _msgFactory.ErrorInvalidSelection();

                return Result.Failed;
            }

            // Left at its defaults, unlike the Flip T and Pick commands, which switch level data
            // off. The level and Z offset read here are passed to CreateNewSystem.
            SelectionDataConfiguration selection = new();

            var selectionData = _cableMngFactory.GetElementData(selectedElement, selection);

            var currentSettingsConfig = _runSettingsFactory.GetCurrentConfiguration();
            if (currentSettingsConfig is null) return Result.Failed;

            // The question is asked only when the settings differ. If the user declines, the
            // current settings are kept, but the run still takes the picked element's level and
            // offset.
            if (!currentSettingsConfig.Equals(selectionData.Definition)
                && _msgService.Question("Picked element type settings are different then current settings. " +
                    "Do you want to update configuration to match selected element?"))
            {
                // The configuration is read again after the refresh, so the run uses what the
                // settings now report rather than selectionData.Definition itself.
                _uiService.RunSettingsRefresh(selectionData.Definition);
                currentSettingsConfig = _runSettingsFactory.GetCurrentConfiguration();
            }
            if (currentSettingsConfig != null)
            {
                return CreateNewSystem(currentSettingsConfig, selectionData.Level, selectionData.LevelZOffset);
            }
            return Result.Failed;
        }

        /// <summary>
        /// Returns Failed when no tray was created or an exception was caught. Returns Succeeded
        /// once the cleanup callback has been queued. refLevel and refLevelOffset stay null for a
        /// run started with Esc.
        /// </summary>
        private Result CreateNewSystem(
            Core.Models.TypeDefinition type, 
            Level refLevel = null, 
            double? refLevelOffset = null)
        {
            // Initialised here because the real report is assigned inside the Commit lambda, and
            // the Idling callback reads it.
            var report = new Models.FamiliesLoadReport();
            bool loadSuccess = false;

            TransactionManager.Modify(_doc,
                settings => settings.Transaction.SetName("ValmeLia - Draw Run"))
                .Commit((_, _) =>
                {
                    try
                    {
                        // Any exception from creating the type or the tray is shown in the error
                        // view and leaves loadSuccess false.
                        CableTrayType cableTrayType = _cableMngFactory.CreateSystem(_doc, type, out report);

                        _tempCableTray = _drawingService.CreateReferenceCableTray(
                            cableTrayType,
                            type,
                            refLevel,
                            refLevelOffset,
                            _doc.ActiveView);
                        loadSuccess = _tempCableTray != null;
                    }
                    catch (System.Exception ex)
                    {
                        _errorView.Exception = ex;
                        _errorView.ShowDialog();
                        return;
                    }
                    if (_tempCableTray != null)
                    {
                        // The temporary tray is selected before the Cable Tray command is posted,
                        // so that tool starts with it as the current selection.
                        _uiDoc.Selection.SetElementIds(
                            new System.Collections.Generic.List<ElementId>() { _tempCableTray.Id });

                        RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(
                            PostableCommand.CableTray);

                        // Warnings are suppressed only when the command can be posted. A posted
                        // command runs after this external command returns.
                        if (_app.CanPostCommand(commandId))
                        {
                            _app.Application.SuppressAllWarningsStart();
                            _app.PostCommand(commandId);
                        }
                    }
                });

            if (!loadSuccess)
                return Result.Failed;

            // The cleanup runs on Idling, after Execute has returned. It deletes the temporary
            // tray in its own transaction, ends warning suppression and warns about families
            // renamed during loading.
            _idlingHandler.Raise(app =>
            {
                TransactionManager.Modify(_doc,
                    settings => settings.Transaction.SetName("ValmeLia - Draw Run Cleanup"))
                    .Commit((_, _) => _doc.Delete(_tempCableTray.Id));
                _app.Application.SuppressAllWarningsEnd();
                if (report.RenamedFamilies.Any())
                {
                    _msgFactory.LoadFamiliesWarning(report);
                }
            });

            return Result.Succeeded;
        }
    }
}
