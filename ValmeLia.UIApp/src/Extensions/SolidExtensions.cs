/*
 * Draws a solid in the document as a DirectShape and returns it.
 */
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Extensions;

public static class SolidExtensions
{
    public static DirectShape Visualize(this Solid solid, Document doc)
    {
        return doc.CreateDirectShape([solid]);
    }
}
