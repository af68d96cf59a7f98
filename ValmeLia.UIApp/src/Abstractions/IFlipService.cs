/*
 * Contract for flipping a Revit element under the given modify options.
 */
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IFlipService
    {
        void Flip(Element element, IModifyOptions options);
    }
}
