using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Toolkit.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TransactionManager = Nice3point.Revit.Toolkit.Utils.TransactionManager;

namespace ValmeLia.UIApp.Services
{
    /// <summary>
    /// Numbers the elements of a picked run by writing prefix, value and suffix into PositionId,
    /// and optionally sets RunId.
    /// </summary>
    public class EnumerateService : IEnumerateService
    {
        private readonly ISelectionService _selectionService;
        private readonly ITraversalTree _traversalTree;
        private readonly ISharedParametersFactory<HGSharedParameterETIMClass> _sharedParametersFactory;

        /// <summary>
        /// The counter lives in fields so the traversal callback can advance it. Each Enumerate
        /// call resets it.
        /// </summary>
        private int _currentValue;
        private int _stepValue;

        public string RunIdParameterName { get; }
        public string PositionIdParameterName { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="selectionService"></param>
        /// <param name="traversalTree"></param>
        /// <param name="sharedParametersFactory"></param>
        public EnumerateService(ISelectionService selectionService, ITraversalTree traversalTree, ISharedParametersFactory<HGSharedParameterETIMClass> sharedParametersFactory)
        {
            _selectionService = selectionService;
            _traversalTree = traversalTree;
            _sharedParametersFactory = sharedParametersFactory;

            RunIdParameterName = HGSharedParameterETIMClass.RunId.GetParameterName();
            PositionIdParameterName = HGSharedParameterETIMClass.PositionId.GetParameterName();
        }

        /// <summary>
        /// Method for enumerating elements with sorted traversal tree
        /// </summary>
        /// <param name="uiDoc">Active document</param>
        /// <param name="runId">RunId to set (always set)</param>
        /// <param name="startValue">Value from which the enumeration will start</param>
        /// <param name="stepValue">Step for each incrementation</param>
        /// <param name="prefix">Prefix for the value</param>
        /// <param name="suffix">Suffix for the value</param>
        public void Enumerate(UIDocument uiDoc, string runId, int startValue, int stepValue, string prefix, string suffix)
        {
            _currentValue = startValue;
            _stepValue = stepValue;

            // Nothing is changed if no element is picked.
            var selectedElement = _selectionService.PickElement(uiDoc, null);

            if (selectedElement == null)
            {
                return;
            }
            TransactionManager
                .Modify(uiDoc.Document, settings => settings.Transaction.SetName("ValmeLia - Enumerate"))
                .Commit((doc, transaction) =>
                {
                    // Traversal starts from the closest end and follows run order, so numbers grow
                    // along the run. All writes share one transaction.
                    _traversalTree.Modify(selectedElement, node =>
                    {
                        if (node.Type == TreeNodeType.Union)
                        {
                            SetRunId(node.Element, runId);
                        }
                        // A blank runId leaves existing RunId values untouched.
                        if (!string.IsNullOrWhiteSpace(runId))
                        {
                            SetRunId(node.Element, runId);
                        }

                        var parameter = _sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.PositionId, node.Element, "EN");

                        // Elements without a text PositionId are skipped and use no number, so
                        // numbering stays consecutive over the elements that get one.
                        if (parameter == null || parameter.StorageType != StorageType.String)
                        {
                            return;
                        }
                        // For example, prefix "A-", start 10, step 5 and no suffix give A-10,
                        // A step of zero gives every element the same number.
                        parameter.Set($"{prefix}{_currentValue}{suffix}");

                        IncrementCurrentValues();

                    }, ModifyOptionsFactory.CreateModifyRunOrderedOption(), TreeStart.Closest);

                });
        }

        private void IncrementCurrentValues()
        {
            _currentValue += _stepValue;
        }

        private IEnumerable<Parameter> CheckParameters(Element element, IEnumerable<Parameter> parameters)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    yield return parameter;
                }
            }
        }

        /// <summary>
        /// Method that sets RunId for the element. If the value is null or empty the RunId parameter will not be set.
        /// </summary>
        /// <param name="element">Element for which to write RunId value</param>
        /// <param name="runId">Value of RunId</param>
        private void SetRunId(Element element, string runId)
        {
            if (string.IsNullOrWhiteSpace(runId))
            {
                return;
            }
            // Elements without a RunId parameter are skipped without error.
            _sharedParametersFactory.GetParameter(HGSharedParameterETIMClass.RunId, element, "EN")?.Set(runId);
        }
    }
}
