/*
 * Command entry points that take the active UI document and return a Revit Result: placing a
 * fitting by type, and convert, revert, split, unsplit and flip under modify options.
 */
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;

namespace ValmeLia.UIApp.Revit.Commands.Templates
{
    public interface ICommandTemplates
    {
        Result PlaceFitting(UIDocument uiDoc, FittingType fittingType);
        Result Convert(UIDocument uiDoc, IModifyOptions options);
        Result Revert(UIDocument uiDoc, IModifyOptions options);
        Result Split(UIDocument uiDoc, IModifyOptions options);
        Result UnSplit(UIDocument uiDoc, IModifyOptions options);
        Result Flip(UIDocument uiDoc, IModifyOptions options);
        Autodesk.Revit.DB.Element ValidateSelection(UIDocument uiDoc);
    }
}
