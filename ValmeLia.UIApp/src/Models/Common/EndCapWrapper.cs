using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models.Common;

/// <summary>
/// A snapshot of an end cap taken before it is deleted, so a new one can be placed in the same
/// position and orientation.
/// </summary>
internal class EndCapWrapper
{
    public Transform Transform { get; }
    public XYZ Origin { get; }

    public EndCapWrapper(Element endCap)
    {
        Transform = (endCap as FamilyInstance)?.GetTransform();
        Origin = (endCap.Location as LocationPoint)?.Point;
    }
}
