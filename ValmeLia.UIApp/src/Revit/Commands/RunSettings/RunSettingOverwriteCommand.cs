/*
 * Replaces the run configuration of a picked cable management element with the active run
 * settings. The picked element must pass system validation, and its stored definition is compared
 * with the active one. If they differ, a cable tray type for the active definition is created in
 * its own transaction, and the overwrite service then applies that type to the element; both steps
 * run inside one named transaction group. Exceptions during creation are shown in an error dialog,
 * and a failed creation ends the command as Failed. Families renamed while loading are reported as
 * a warning afterwards.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Attributes;
using ValmeLia.UIApp.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Revit.Filters;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Views.Views.Error;
using ValmeLia.UIApp.Abstractions;

namespace ValmeLia.UIApp.Revit.Commands.RunSettings
{
    [Transaction(TransactionMode.Manual)]
    public class RunSettingOverwriteCommand : RevitAppCommand<App>
    {
        #region class members

        /// <summary>
        /// These fields are refilled on every Execute from the container and the active UI
        /// document.
        /// </summary>
        private UIDocument _uiDoc;
        private Document _doc;
        private ValmeLia.UIApp.Abstractions.ISelectionService _selectionService;
        private ValmeLia.UIApp.Abstractions.IValidationService _validationService;
        private ValmeLia.UIApp.Abstractions.IMessageFactory _msgFactory;
        private ValmeLia.UIApp.Abstractions.IMessageService _msgService;
        private ValmeLia.UIApp.Abstractions.ICableManagementSystemFactory _cableMngFactory;
        private ValmeLia.UIApp.Abstractions.IRunSettingsFactory _runSettingsFactory;
        private ValmeLia.UIApp.Abstractions.IOverwriteService _overwriteService;
        private ErrorView _errorView;

        #endregion
        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region class members

            _uiDoc = commandData.Application.ActiveUIDocument;
            _doc = _uiDoc.Document;
            _selectionService = container.Resolve<ValmeLia.UIApp.Abstractions.ISelectionService>();
            _validationService = container.Resolve<ValmeLia.UIApp.Abstractions.IValidationService>();
            _msgFactory = container.Resolve<ValmeLia.UIApp.Abstractions.IMessageFactory>();
            _msgService = container.Resolve<ValmeLia.UIApp.Abstractions.IMessageService>();
            _cableMngFactory = container.Resolve<ValmeLia.UIApp.Abstractions.ICableManagementSystemFactory>();
            _runSettingsFactory = container.Resolve<ValmeLia.UIApp.Abstractions.IRunSettingsFactory>();
            _overwriteService = container.Resolve<ValmeLia.UIApp.Abstractions.IOverwriteService>();
            _errorView = container.Resolve<ErrorView>();

            #endregion
            // A null pick, such as an aborted selection, ends the command as Cancelled with no
            // message.
            var selectedElement = _selectionService.PickElement(_uiDoc);
            if(selectedElement == null) 
                return Result.Cancelled;
            if (_validationService.IsElementValidPartOfSystem(selectedElement))
            {
                // Element data is gathered with the level and level Z offset lookups turned off;
                // only its Definition is used below.
                var configuration = new SelectionDataConfiguration { GetLevel = false, GetLevelZOffset = false };
                var data = _cableMngFactory.GetElementData(selectedElement, configuration);
                var currentDefinition = _runSettingsFactory.GetCurrentConfiguration();
                // Re-applying an identical definition is refused with an error titled for the
                // overwrite; the comparison relies on the definition type's Equals.
                if (data.Definition.Equals(currentDefinition))
                {
                    _msgService.SetTitle("ValmeLia - Overwrite error");
                    _msgService.Error("The selected element configuration is the same as the new configuration.");
                    return Result.Failed;
                }
                // Reached only when the definitions differ; a missing current configuration fails
                // without a message.
                if (currentDefinition == null) return Result.Failed;
                // The report and the success flag are assigned inside the transaction lambdas
                // through closure capture and are read after the group ends.
                var report = new FamiliesLoadReport();
                bool loadSuccess = false;
                TransactionManager
                    .Modify(_doc, settings => settings.GroupTransaction.SetName("ValmeLia - Overwrite Run"))
                    .Assimilate(
                        (doc, transactionGroup) =>
                        {                          
                            CableTrayType currentCableTrayType = null;
                            // System creation is committed in its own transaction before the
                            // overwrite, so the new cable tray type exists in the document when
                            // the overwrite service uses it.
                            TransactionManager.Modify(doc).Commit(
                                (_, _) =>
                                {
                                    // Exceptions from creation are shown in the resolved error
                                    // view and swallowed; the lambda then returns normally and
                                    // loadSuccess stays false.
                                    try
                                    {
                                         currentCableTrayType =
                                             _cableMngFactory.CreateSystem(_doc, currentDefinition, out report);
                                         if (currentCableTrayType != null)
                                             loadSuccess = true;
                                    }
                                    catch(Exception e)
                                    {
                                        _errorView.Exception = e;
                                        _errorView.ShowDialog();

                                    }
                                });
                            // The overwrite runs inside the group but outside the creation
                            // transaction, and it is skipped when no type was produced.
                            if(currentCableTrayType != null)
                                _overwriteService.Overwrite(selectedElement, currentDefinition, currentCableTrayType);
                        });
                           
                // A failed creation ends as Failed even though the group has already run.
                if (!loadSuccess)
                    return Result.Failed;
                // Families renamed while loading trigger a warning, and the command still
                // succeeds.
                if(report.RenamedFamilies.Any())
                    _msgFactory.LoadFamiliesWarning(report);
                return Result.Succeeded;
            }
            _msgFactory.ErrorInvalidSelection();
            return Result.Failed;
        }
    }
}
