/*
 * Strategy for picking a list of elements, given a predicate to validate candidates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Extensions.SelectionExtensions
{
    public interface IPickElementsOption
    {
        List<Element> PickElement(UIDocument uiDocument, Func<Element, bool> validateElements);
    }
}
