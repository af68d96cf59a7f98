/*
 * Flips the cover side of elements reached by a traversal from a start element by toggling their
 * ChangeConverSide shared parameter, each change in its own committed transaction. Flip passes a
 * per-node callback and the modify options to the traversal tree. The root is toggled directly,
 * and every other node is compared with the nearest qualifying ancestor that GetValidParent finds.
 * If the node or that ancestor is a horizontal elbow, FlipHorizontalElbow handles the pair;
 * otherwise the centroid test toggles the node and reverts the toggle when its clearance solid
 * ends up farther from the parent's. Nodes without the parameter are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;
using Nice3point.Revit.Extensions;
using Nice3point.Revit.Toolkit.Utils;

namespace ValmeLia.UIApp.Services;

public partial class FlipService : IFlipService
{
    /// <summary>
    /// Supplies the nodes, their parent links and node types that the flip walks; Flip hands its
    /// options on to it unchanged.
    /// </summary>
    private readonly ITraversalTree _traversalTree;
    private readonly IValidationService _validationService;
    /// <summary>
    /// Resolves ETIM shared parameters per element: the cover-side toggle, and the manufacturer
    /// reference that GetValidParent checks when choosing a parent.
    /// </summary>
    private readonly ISharedParametersFactory<Core.Models.Enums.HGSharedParameterETIMClass> _sharedParametersFactory;

    public FlipService(ITraversalTree traversalTree, IValidationService validationService, ISharedParametersFactory<Core.Models.Enums.HGSharedParameterETIMClass> sharedParametersFactory)
    {
        _traversalTree = traversalTree;
        _validationService = validationService;
        _sharedParametersFactory = sharedParametersFactory;
    }

    public void Flip(Element element, IModifyOptions options)
    {
        // A null element throws at once; otherwise all the work happens inside the callback, once
        // per node the traversal visits.
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        var doc = element.Document;

        _traversalTree.Modify(element, node =>
        {
            // Elements that lack the cover-side parameter are neither flipped nor used in any
            // comparison.
            var changeCoverSideParam = _sharedParametersFactory.GetParameter(Core.Models.Enums.HGSharedParameterETIMClass.ChangeConverSide, node.Element);
            
            if(changeCoverSideParam == null)
            {
                return;
            }

            // The value is read before any change, so every later toggle sets its negation and
            // every revert restores this original value.
            var changeCoverSide = changeCoverSideParam.AsBool();

            // The root is flipped unconditionally, without any geometric check.
            if(node.IsRoot)
            {
                TransactionManager.Modify(doc, settings => settings.Transaction)
                    .Commit((doc, transaction) =>
                    {
                        changeCoverSideParam.Set(!changeCoverSide);
                    });
            }

            // A non-root node without a parent has nothing to compare with, so it stays unchanged.
            // The root falls through to the else branch, where GetValidParent returns null when
            // the root has no parent, and that ends the callback.
            if(node.Parent == null && !node.IsRoot)
            {
                return;
            }
            else
            {
                var currentParent = GetValidParent(node);

                if (currentParent == null)
                {
                    return;
                }

                // The elbow check comes first: a horizontal elbow at either the node or its parent
                // takes the dedicated path instead of the centroid comparison.
                if (IsHorizontalElbow(currentParent) || IsHorizontalElbow(node))
                {
                    /* Special handling for horizontal elbows connected to components/elbows */
                    FlipHorizontalElbow(node, currentParent, changeCoverSideParam, changeCoverSide);
                }
                else
                {
                    FlipNodeUsingClearanceCentroid(node, currentParent, changeCoverSideParam, changeCoverSide);
                }
            }
        }, options);
    }

    /// <summary>
    /// Used to detect rotated elements
    /// </summary>
    private bool SolidsSharesFace(Solid firstElementClearanceArea, Solid secondElementClearanceArea)
    {
        // Returns true as soon as any edge of the first solid, taken as a curve, overlaps any face
        // of the second. Returns false when no pair overlaps, including when either solid has no
        // edges or no faces.
        var firstElementEdges = firstElementClearanceArea.Edges;

        foreach (var secondElementFace in secondElementClearanceArea.Faces)
        {
            if (!(secondElementFace is Face face))
            {
                continue;
            }

            foreach (var item in firstElementEdges)
            {
                var edge = (Edge)item;
                var curve = edge.AsCurve();
                if (face.Intersect(curve) == SetComparisonResult.Overlap)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool IsSolidIntersectingSolid(Solid firstSolid, Solid secondSolid)
    {
        // Runs the same edge-against-face overlap test as SolidsSharesFace with the roles swapped:
        // here the faces come from the first solid and the edges from the second.
        var firstElementFaces = firstSolid.Faces;
        var secondElementEdges = secondSolid.Edges;

        foreach (var faceItem in firstElementFaces)
        {
            var face = faceItem as Face;

            foreach (var edgeItem in secondElementEdges)
            {
                var edge = edgeItem as Edge;
                var curve = edge.AsCurve();
                if (face.Intersect(curve) == SetComparisonResult.Overlap)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Compares current element to parent element, by measuring the distance between the center
    /// of clearance area. Detects rotation if it has happened instead of "just" cover turning.
    /// </summary>
    private void FlipNodeUsingClearanceCentroid(TreeNode node, TreeNode parent, Parameter changeCoverSideParameter, bool changeCoverSide)
    {
        var doc = node.Element.Document;
        var elementClearanceArea = NodeGetBrarorenClearanceArea(node);
        var parentClearanceArea = NodeGetBrarorenClearanceArea(parent);

        // Without a clearance solid on both elements there is no distance to compare, so the node
        // is left unflipped.
        if (elementClearanceArea == null || parentClearanceArea == null)
        {
            return;
        }

        var parentCentroid = parentClearanceArea.ComputeCentroid();
        var elementCentroid = elementClearanceArea.ComputeCentroid();
        // The distance between the two clearance centroids before the toggle is the baseline.
        var originalCentroidDistance = parentCentroid.DistanceTo(elementCentroid);

        // The toggle is committed first; both clearance solids are then fetched again rather than
        // reusing the earlier ones.
        TransactionManager.Modify(doc, settings => settings.Transaction).Commit((doc, transaction) =>
        {
            changeCoverSideParameter.Set(!changeCoverSide);
        });

        var newElementClearanceArea = NodeGetBrarorenClearanceArea(node);
        var newParentCentroid = NodeGetBrarorenClearanceArea(parent).ComputeCentroid();
        var newElementCentroid = newElementClearanceArea.ComputeCentroid();
        var newCentroidDistance = newParentCentroid.DistanceTo(newElementCentroid);

        // Example: a baseline of 1.2 and a new distance of 1.5 mean the node moved away, so the
        // original value is restored. A new distance of 0.9, or exactly 1.2, keeps the flip
        // because the comparison is strict.
        if(newCentroidDistance > originalCentroidDistance)
        {
            TransactionManager.Modify(node.Element.Document, settings => settings.Transaction)
                .Commit((doc, transaction) =>
            {
                changeCoverSideParameter.Set(changeCoverSide);
            });
        }
    }

    private bool IsHorizontalElbow(TreeNode node)
    {
        bool isHorizontalElbow = false;

        // Only ChangeDirection nodes with exactly two connectors qualify. Connector origins at Z
        // 3.0 and 3.0 make a horizontal elbow; Z 3.0 and 4.5 do not. The Z comparison uses the
        // IsAlmostEqual tolerance, not exact equality.
        if (node.Type != TreeNodeType.ChangeDirection)
            return isHorizontalElbow;

        if (node.Connectors.Count() != 2)
            return isHorizontalElbow;

        var firstElbowConnectorOriginZ = node.Connectors.FirstOrDefault().Origin.Z;
        var secondElbowConnectorOriginZ = node.Connectors.LastOrDefault().Origin.Z;

        if (firstElbowConnectorOriginZ.IsAlmostEqual(secondElbowConnectorOriginZ))
        {
            isHorizontalElbow = true;
        }

        return isHorizontalElbow;
    }

    private Solid NodeGetBrarorenClearanceArea(TreeNode node)
    {
        // A null node throws. The method returns null when the node has no element or its geometry
        // yields no solids; otherwise GetBrarorenClearanceArea picks the solid.
        if (node == null)
        {
            throw new ArgumentNullException(nameof(node));
        }

        Solid brarorenClearanceArea = null;

        if (node.Element == null)
            return brarorenClearanceArea;

        // Geometry is queried afresh on every call, using default Options.
        var solids = node.Element.get_Geometry(new Options())
            .GetSolids();

        if (!solids.Any())
            return brarorenClearanceArea;

        brarorenClearanceArea = GetBrarorenClearanceArea(node.Element.Document, solids);

        return brarorenClearanceArea;
    }

    /// <summary>
    /// Picks the first visible solid whose graphics style is named exactly "Braroren_Clearance
    /// Area"; null if none matches.
    /// </summary>
    public Solid GetBrarorenClearanceArea(Document doc, IEnumerable<Solid> solids)
    {
        Solid solid = null;

        foreach (var bestGuessSolid in solids)
        {
            if (bestGuessSolid.Visibility != Visibility.Visible)
                continue;

            var id = bestGuessSolid.GraphicsStyleId;

            // Solids with no graphics style id, or an invalid one, are skipped before the document
            // lookup.
            if (id == null || id == ElementId.InvalidElementId)
                continue;

            // The name comparison is exact and case-sensitive.
            if (doc.GetElement(id) is not GraphicsStyle element || element.Name != "Braroren_Clearance Area")
                continue;

            solid = bestGuessSolid;

            break;
        }

        return solid;
    }

    /// <summary>
    /// Walks up ancestors, skipping unions, unconverted straights, elements without a manufacturer
    /// reference and references not reported Valid; null when none qualifies.
    /// </summary>
    private TreeNode GetValidParent(TreeNode node)
    {
        var parent = node.Parent;

        while(true)
        {
            if(parent == null)
            {
                return null;
            }

            // Example: in a chain node → Union → UnconvertedStraight → fitting, the first two
            // ancestors are passed over. The fitting is returned if it has a manufacturer
            // reference whose status is Valid.
            if(parent.Type is TreeNodeType.Union || parent.Type is TreeNodeType.UnconvertedStraight)
            {
                parent = parent.Parent;
                continue;
            }

            var manufacturerReferencePar = _sharedParametersFactory.GetParameter(Core.Models.Enums.HGSharedParameterETIMClass.ManufacturerReference, parent.Element);

            if (manufacturerReferencePar == null)
            {
                parent = parent.Parent;
                continue;
            }

            if (_validationService.GetReferenceStatus(manufacturerReferencePar.AsString()) != ReferenceStatus.Valid)
            {
                parent = parent.Parent;
                continue;
            }

            return parent;
        }
    }
}
