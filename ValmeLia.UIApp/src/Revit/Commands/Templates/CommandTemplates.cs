/*
 * Implements shared command bodies for cable management editing: placing fittings from the active
 * run settings, and converting, splitting, reverting, unsplitting or flipping a picked element.
 * Every action except fitting placement first gets its target through ValidateSelection or
 * ValidateReference. Both pick through the selection service and accept only elements the
 * validation service recognises as part of a system. The action then hands the element and the
 * modify options to the matching service. Split, UnSplit and Flip wrap their service call in a
 * named transaction or transaction group, while Convert and Revert call their service without one.
 * Outcomes are reported through the message service and a Revit Result.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Models;
using ValmeLia.Core.Extensions;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.UIApp.Revit.Filters;

namespace ValmeLia.UIApp.Revit.Commands.Templates
{
    public class CommandTemplates : ICommandTemplates
    {
        #region class members

        private readonly ICableManagementSystemFactory _cmFactory;
        private readonly IRunSettingsFactory _runSettingsFactory;
        private readonly IMessageService _msgService;
        private readonly IMessageFactory _msgFactory;
        private readonly ISelectionService _selectionService;
        private readonly IConversionService _conversionService;
        private readonly IValidationService _validationService;
        private readonly ISplittingService _splittingService;
        private readonly IFlipService _flipService;

        #endregion

        /// <summary>
        /// All collaborators come in through the constructor and are kept read-only; the instance
        /// holds no other state between calls.
        /// </summary>
        public CommandTemplates(
            ICableManagementSystemFactory cmFactory, IRunSettingsFactory runSettingsFactory, IMessageService msgService, 
            IMessageFactory msgFactory, ISelectionService selectionService, IConversionService conversionService,
            IValidationService validationService, ISplittingService splittingService, IFlipService flipService)
        {
            _cmFactory = cmFactory;
            _runSettingsFactory = runSettingsFactory;
            _msgService = msgService;
            _msgFactory = msgFactory;
            _selectionService = selectionService;
            _conversionService = conversionService;
            _validationService = validationService;
            _splittingService = splittingService;
            _flipService = flipService;
        }

        #region Actions

        /// <summary>
        /// Places a fitting of the requested type for the current run-settings definition, creating
        /// the cable management system type first when the document lacks one.
        /// </summary>
        public Result PlaceFitting(UIDocument uiDoc, FittingType fittingType)
        {
            #region class members

            var doc = uiDoc.Document;
            var definition = _runSettingsFactory.GetCurrentConfiguration();
            var cmType = _cmFactory.GetCMTypeFromDefinition(doc, definition);
            // The report stays empty unless the system is created below, so the renamed-family
            // warning at the end can only appear after a creation.
            var report = new FamiliesLoadReport();

            #endregion

            #region Create base system if it does not exist
            // Creation is committed in a named transaction before the fitting lookup, so cmType
            // refers to an element already in the document by then.
            if (cmType == null)
            {
                TransactionManager.Modify(doc, settings => settings.Transaction.SetName("ValmeLia - Create new ValmeLia System"))
                    .Commit(
                        (doc, transaction) =>
                        {
                            cmType = _cmFactory.CreateSystem(doc, definition, out report);

                        });
            }

            #endregion

            #region Place fitting

            var fitting = _cmFactory.GetSystemFitting(cmType, fittingType);
            var fittingStatus = _cmFactory.GetFittingStatus(fitting);
            // Any status other than Valid stops placement with an error naming the fitting type
            // and the formatted status.
            if (fittingStatus != ReferenceStatus.Valid)
            {
                _msgService.Error($"{fittingType.GetDescription()} status for this configurations is: {_cmFactory.FormatFittingStatus(fittingStatus)}");
                return Result.Failed;
            }
            // The invalid placements returned here are listed one per line in the question and are
            // the input for removal.
            var invalidPlacements = _cmFactory.PlaceFitting(fitting, definition, uiDoc);
            if (invalidPlacements.Any())
            {
                var invalidPlacementsText = string.Join("\n", invalidPlacements);
                var question = _msgService.Question($"Some of the placed {fittingType.GetDescription()} were connected with elements of a different system type or were placed incorrectly.\nDo you want to remove the ones placed incorrectly?\nInvalid element Ids:\n{invalidPlacementsText}");
                // The invalid fittings are removed only on a yes answer, in their own named
                // transaction, and the ids actually removed are listed afterwards. A no answer
                // keeps them and still returns Succeeded.
                if (question)
                {
                    var removedElementIds = Enumerable.Empty<ElementId>();

                    TransactionManager.Modify(doc, settings => settings.Transaction.SetName($"ValmeLia - Clear Invalid {fittingType.GetDescription()}"))
                        .Commit(
                            (doc, transaction) =>
                            {
                                removedElementIds = _cmFactory.RemoveInvalidFittings(invalidPlacements, doc);
                                if (removedElementIds.Any())
                                {
                                    var removedElementIdsText = string.Join("\n", removedElementIds);
                                    _msgService.Show($"Removed elements with Ids:\n{removedElementIdsText}");
                                }
                            });
                }
            }
            if (report.RenamedFamilies.Any())
                _msgFactory.LoadFamiliesWarning(report);
            #endregion

            return Result.Succeeded;
        }
        /// <summary>
        /// Converts the validated element with the given options and opens no transaction here.
        /// Straights with invalid lengths are listed as an error, yet the result is still
        /// Succeeded.
        /// </summary>
        public Result Convert(UIDocument uiDoc, IModifyOptions options)
        {
            var doc = uiDoc.Document;
            var selectedElement = ValidateSelection(uiDoc);
            // A cancelled pick and a rejected element both come back as null and give Failed.
            if (selectedElement == null) return Result.Failed;
            ConversionReport report = _conversionService.Convert(selectedElement, options);
            if (report.InvalidStraights.Any())
            {
                var invalidStraightsText = string.Join("\n", report.InvalidStraights.Select(s => $"ElementId: {s.Element.Id} | Length: {s.Length}"));
                _msgService.Error($"Some of the elements with invalid lengths can't be converted:\n{invalidStraightsText}");
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Splits at the point the user clicked. A reference is picked rather than an element, so
        /// its GlobalPoint can be passed to the splitting service inside a transaction named after
        /// the option scope.
        /// </summary>
        public Result Split(UIDocument uiDoc, IModifyOptions options)
        {
            #region class memebers

            var doc = uiDoc.Document;
            var selectedReference = ValidateReference(uiDoc);
            if (selectedReference == null) return Result.Failed;

            #endregion

            #region Action
            TransactionManager.Modify(doc, settings => settings.Transaction.SetName($"ValmeLia - Split {options.Scope.GetDescription()}"))
                .Commit(
                    (doc, transaction) =>
                    {
                        _splittingService.Split(doc.GetElement(selectedReference), options, selectedReference.GlobalPoint);
                    });
            #endregion

            return Result.Succeeded;
        }
        /// <summary>
        /// Reverts through the conversion service without opening a transaction here and inspects
        /// no result.
        /// </summary>
        public Result Revert(UIDocument uiDoc, IModifyOptions options)
        {
            var doc = uiDoc.Document;
            var selectedElement = ValidateSelection(uiDoc);
            if (selectedElement == null) return Result.Failed;
            _conversionService.Revert(selectedElement, options);
            return Result.Succeeded;
        }
        /// <summary>
        /// Unsplits the validated element inside a transaction named after the option scope.
        /// </summary>
        public Result UnSplit(UIDocument uiDoc, IModifyOptions options)
        {
            #region class memebers

            var doc = uiDoc.Document;
            var selectedElement = ValidateSelection(uiDoc);
            if (selectedElement == null) return Result.Failed;


            #endregion

            #region Action
            TransactionManager.Modify(doc, settings => settings.Transaction.SetName($"ValmeLia - Unsplit {options.Scope.GetDescription()}"))
                .Commit(
                    (doc, transaction) =>
                    {
                        _splittingService.Unsplit(selectedElement, options);
                    });
            #endregion

            return Result.Succeeded;
        }
        public Result Flip(UIDocument uiDoc, IModifyOptions options)
        {
            #region class memebers

            var doc = uiDoc.Document;
            var selectedElement = ValidateSelection(uiDoc);
            if (selectedElement == null) return Result.Failed;
            // Only cable tray fittings can be flipped; any other category fails silently, without
            // a message.
            if (!selectedElement.Category.Id.AreEquals(BuiltInCategory.OST_CableTrayFitting)) return Result.Failed;
            #endregion

            #region Action
            // A transaction group is used and assimilated, so transactions committed during the
            // flip collapse into one undo entry.
            TransactionManager.Modify(doc, settings => settings.GroupTransaction.SetName($"ValmeLia - Flip {options.Scope.GetDescription()}"))
                .Assimilate(
                    (doc, transactionGroup) =>
                    {
                        _flipService.Flip(selectedElement, options);
                    });
            #endregion

            return Result.Succeeded;
        }

        #endregion

        #region Class Methods
        /// <summary>
        /// Picks one element and returns it only if the validation service accepts it as part of a
        /// system. A cancelled pick returns null quietly, while a rejected element shows the
        /// invalid-selection error and returns null.
        /// </summary>
        public Element ValidateSelection(UIDocument uiDoc)
        {
            var selectedElement = _selectionService.PickElement(uiDoc);
            if(selectedElement == null) return null;
            if (!_validationService.IsElementValidPartOfSystem(selectedElement))
            {
                _msgFactory.ErrorInvalidSelection();
                return null;
            }
            return selectedElement;
        }
        /// <summary>
        /// Applies the same checks as ValidateSelection but returns the Reference, so the picked
        /// point survives. A reference that resolves to no element is also reported as an invalid
        /// selection.
        /// </summary>
        private Reference ValidateReference(UIDocument uiDoc)
        {
            var selectedReference = _selectionService.PickReference(uiDoc);
            if(selectedReference == null) return null;
            var selectedElement = uiDoc.Document.GetElement(selectedReference);
            if(selectedElement == null)
            {
                _msgFactory.ErrorInvalidSelection();
                return null;
            }
            if (!_validationService.IsElementValidPartOfSystem(selectedElement))
            {
                _msgFactory.ErrorInvalidSelection();
                return null;
            }
            return selectedReference;
        }
        #endregion
    }
}
