using Autodesk.Revit.DB;
using Nice3point.Revit.Extensions;

namespace ValmeLia.UIApp.Extensions;

public static class CableTrayFittingExtensions
{
    /// <summary>
    /// Constructs a reference vector from a straight element.
    /// </summary>
    /// <param name="straight">The straight element from which to construct the reference vector.</param>
    /// <returns>A reference vector derived from the straight element.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the provided straight element is null.</exception>
    /// <exception cref="ArgumentException"/>
    public static XYZ ConstructReferenceVectorFromStraight(this Element straight)
    {
        if (straight == null) throw new ArgumentNullException(nameof(straight));

        var categoryId = straight.Category.Id;
        if (!categoryId.AreEquals(BuiltInCategory.OST_CableTrayFitting))
            throw new ArgumentException("The straight is not a cable tray fitting.");

        var connectors = straight.CollectConnectors();
        var connector = connectors.GetConnector(1);

        // The result is negated, so it points opposite to connector 1's X axis.
        return connector.CoordinateSystem.BasisX.Negate();
    }
}
