/*
 * Declares numbering elements of a run from a start value and step, with prefix and suffix, plus
 * two parameter names.
 */
using Autodesk.Revit.UI;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IEnumerateService
    {
        string RunIdParameterName { get; }

        string PositionIdParameterName { get; }

        void Enumerate(UIDocument uiDoc, string runId, int startValue, int stepValue, string prefix, string suffix);
    }
}
