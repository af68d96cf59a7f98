/*
 * Copies the run settings of a picked element into the run settings UI. An empty pick returns
 * Cancelled. An element that fails the system check gets the invalid-selection error and Failed. A
 * valid element's definition is read through the cable management factory and passed to
 * RunSettingsRefresh.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Configurations;
using Onbox.Abstractions.V9;
using Onbox.Revit.V9.Commands;

namespace ValmeLia.UIApp.Revit.Commands.RunSettings
{
    [Transaction(TransactionMode.Manual)]
    public class RunSettingPickCommand : RevitAppCommand<App>
    {
        /// <summary>
        /// These services are resolved at the start of Execute and are read nowhere else in the
        /// class.
        /// </summary>
        private UIDocument _uiDoc;
        private ISelectionService _selectionService;
        private IValidationService _validationService;
        private IMessageFactory _msgFactory;
        private ICableManagementSystemFactory _cableMngFactory;
        private IRunSettingsUIService _uiService;
        public override Result Execute(IContainerResolver container, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _uiDoc = commandData.Application.ActiveUIDocument;
            _selectionService = container.Resolve<ISelectionService>();
            _validationService = container.Resolve<IValidationService>();
            _msgFactory = container.Resolve<IMessageFactory>();
            _cableMngFactory = container.Resolve<ICableManagementSystemFactory>();
            _uiService = container.Resolve<IRunSettingsUIService>();

            var element = _selectionService.PickElement(_uiDoc);

            // Level, Z offset and cable tray type are switched off because only
            // selectionData.Definition is used below.
            var selection = new SelectionDataConfiguration
            {
                GetLevel = false,
                GetLevelZOffset = false,
                GetCableTrayType = false
            };
            if (element is null) return Result.Cancelled;
            if (_validationService.IsElementValidPartOfSystem(element))
            {
                var selectionData = _cableMngFactory.GetElementData(element, selection);

                _uiService.RunSettingsRefresh(selectionData.Definition);

                return Result.Succeeded;
            }
            else
            {
                _msgFactory.ErrorInvalidSelection();
                return Result.Failed;
            }
        }
    }
}
