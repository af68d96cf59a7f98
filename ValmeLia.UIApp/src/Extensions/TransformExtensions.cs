using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Extensions;

public static class TransformExtensions
{
    public static void Visualize(this Transform transform, Document doc, double scale = 3)
    {
        // Prepare lines for each basis vector
        var lines = Enumerable.Range(0, 3)
          .Select(transform.get_Basis)
          .Select(x => Line.CreateBound(transform.Origin, transform.Origin + (x * scale)));

        // Assuming one line for each basis vector (X, Y, Z): Red, Green, Blue
        var colors = new List<Color>()
        {
            new(255, 0, 0), // Red for X
            new(0, 128, 0),    // Green for Y
            new(70, 65, 240)  // Blue for Z
        };

        // Zip lines and colors into one sequence and process them
        foreach (var (line, color) in lines.Zip(colors, (line, color) => (line, color)).ToList())
        {
            // One DirectShape per axis so each line can take its own override colour.
            var directShape = doc.CreateDirectShape([line]);

            // Apply custom color and style to the line
            var ogs = new OverrideGraphicSettings();
            ogs.SetProjectionLineColor(color);
            ogs.SetProjectionLineWeight(4);
            // Overrides apply to the active view only. Other views show the lines with default
            // graphics.
            doc.ActiveView.SetElementOverrides(directShape.Id, ogs);
        }
    }
}
