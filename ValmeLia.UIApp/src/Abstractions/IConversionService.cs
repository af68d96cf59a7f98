/*
 * Declares converting and reverting a Revit Element under IModifyOptions, and adding or removing a
 * reference tray. ConvertElement takes its ConversionReport by ref, so an implementation may
 * update or replace the caller's report.
 */
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IConversionService
    {
        ConversionReport Convert(Element element, IModifyOptions options);

        IList<Element> Revert(Element element, IModifyOptions options);

        void ConvertElement(Document doc, Element element, ref ConversionReport report);

        void CreateReferenceTray(Element element, Document doc);

        void RemoveReferenceTray(Document doc);
    }
}
