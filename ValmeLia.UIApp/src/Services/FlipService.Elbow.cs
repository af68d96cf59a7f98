using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;

namespace ValmeLia.UIApp.Services;

public partial class FlipService
{
    /// <summary>
    /// For a horizontal elbow the clearance centroids say little, as turning the cover moves the
    /// zone around the bend. Instead the node keeps its flip unless its clearance zone touched the
    /// parent's before (a face of one crossed by an edge of the other) and no longer does.
    /// Without a clearance solid on either side the node is not flipped.
    /// </summary>
    private void FlipHorizontalElbow(TreeNode node, TreeNode parent, Parameter changeCoverSideParam, bool changeCoverSide)
    {
        var elementClearanceArea = NodeGetBrarorenClearanceArea(node);
        var parentClearanceArea = NodeGetBrarorenClearanceArea(parent);
        if (elementClearanceArea == null || parentClearanceArea == null)
        {
            return;
        }

        bool touchedBefore = ClearanceAreasTouch(elementClearanceArea, parentClearanceArea);

        TransactionManager.Modify(node.Element.Document, settings => settings.Transaction).Commit((doc, transaction) =>
        {
            changeCoverSideParam.Set(!changeCoverSide);
        });

        // Geometry is read again after the commit, for both, as in FlipNodeUsingClearanceCentroid.
        var newElementClearanceArea = NodeGetBrarorenClearanceArea(node);
        var newParentClearanceArea = NodeGetBrarorenClearanceArea(parent);
        bool touchesAfter = newElementClearanceArea != null && newParentClearanceArea != null
            && ClearanceAreasTouch(newElementClearanceArea, newParentClearanceArea);

        if (touchedBefore && !touchesAfter)
        {
            TransactionManager.Modify(node.Element.Document, settings => settings.Transaction).Commit((doc, transaction) =>
            {
                changeCoverSideParam.Set(changeCoverSide);
            });
        }
    }

    /// <summary>
    /// Edges of the element's zone on faces of the parent's, or the other way round.
    /// </summary>
    private bool ClearanceAreasTouch(Solid elementClearanceArea, Solid parentClearanceArea)
    {
        return SolidsSharesFace(elementClearanceArea, parentClearanceArea)
            || IsSolidIntersectingSolid(elementClearanceArea, parentClearanceArea);
    }
}
