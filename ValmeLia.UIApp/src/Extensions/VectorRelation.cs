/*
 * Ways two vectors can relate, with Undefined as the default zero value.
 */
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions
{
    public enum VectorRelation
    {
        Undefined,
        Equals,
        Parpendicular,
        Opposite,
        Positive,
        Negative
    }
}
