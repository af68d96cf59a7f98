// Stand-in for the Revit host (not Revit itself): geometry elements and box solids with real faces and edges.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        internal GeometryElement(List<GeometryObject> objects) { _objects = objects; }
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly List<GeometryObject> _symbolGeometry;

        internal GeometryInstance(List<GeometryObject> symbolGeometry, Transform transform)
        {
            _symbolGeometry = symbolGeometry;
            Transform = transform;
        }

        public Transform Transform { get; }

        /// <summary>
        /// Only solids are moved by the transform here; any other geometry comes back unchanged,
        /// unlike Revit, which gives all instance geometry in model coordinates.
        /// </summary>
        public GeometryElement GetInstanceGeometry() =>
            new GeometryElement(_symbolGeometry.Select(g => g is Solid s ? s.Transformed(Transform) : g).ToList());
    }

    // Only boxes (possibly moved and rotated): 8 corners, 6 faces, 12 edges.
    public class Solid : GeometryObject
    {
        private readonly XYZ[] _corners;

        private Solid(XYZ[] corners, ElementId styleId)
        {
            _corners = corners;
            GraphicsStyleId = styleId;
        }

        internal static Solid Box(XYZ min, XYZ max, ElementId styleId)
        {
            var c = new XYZ[8];
            for (var i = 0; i < 8; i++)
                c[i] = new XYZ((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
            return new Solid(c, styleId);
        }

        internal Solid Transformed(Transform t) => new Solid(_corners.Select(t.OfPoint).ToArray(), GraphicsStyleId) { Visibility = Visibility };

        public XYZ ComputeCentroid() => _corners.Aggregate(XYZ.Zero, (a, b) => a + b) / 8;

        public FaceArray Faces
        {
            get
            {
                // The faces are plain Face objects; Revit gives a box's faces as PlanarFace, so
                // type checks such as "is PlanarFace" find none here.
                var faces = new FaceArray();
                foreach (var (a, b, c, d) in new[] { (0, 1, 3, 2), (4, 5, 7, 6), (0, 1, 5, 4), (2, 3, 7, 6), (0, 2, 6, 4), (1, 3, 7, 5) })
                    faces.Append(new Face(_corners[a], _corners[b], _corners[c], _corners[d]));
                return faces;
            }
        }

        public EdgeArray Edges
        {
            get
            {
                var edges = new EdgeArray();
                for (var i = 0; i < 8; i++)
                    foreach (var bit in new[] { 1, 2, 4 })
                        if ((i & bit) == 0)
                            edges.Append(new Edge(Line.CreateBound(_corners[i], _corners[i | bit])));
                return edges;
            }
        }

        public BoundingBoxXYZ GetBoundingBox() => new BoundingBoxXYZ
        {
            Min = new XYZ(_corners.Min(c => c.X), _corners.Min(c => c.Y), _corners.Min(c => c.Z)),
            Max = new XYZ(_corners.Max(c => c.X), _corners.Max(c => c.Y), _corners.Max(c => c.Z))
        };
    }

    // A planar rectangle p0-p1-p2-p3.
    public class Face
    {
        private readonly XYZ _p0;
        private readonly XYZ _u;
        private readonly XYZ _v;

        internal Face(XYZ p0, XYZ p1, XYZ p2, XYZ p3)
        {
            _p0 = p0;
            _u = p1 - p0;
            _v = p3 - p0;
        }

        public SetComparisonResult Intersect(Curve curve)
        {
            const double tol = 1e-9;
            var n = _u.CrossProduct(_v).Normalize();
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            double da = (a - _p0).DotProduct(n), db = (b - _p0).DotProduct(n);
            if (Math.Abs(da) <= tol && Math.Abs(db) <= tol)
                return SegmentOverlapsRectangle(a, b) ? SetComparisonResult.Subset : SetComparisonResult.Disjoint;
            if ((da > tol && db > tol) || (da < -tol && db < -tol))
                return SetComparisonResult.Disjoint;
            var p = a + (b - a) * (da / (da - db));
            return Inside(p, tol) ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        private bool Inside(XYZ p, double tol)
        {
            var s = (p - _p0).DotProduct(_u) / _u.DotProduct(_u);
            var t = (p - _p0).DotProduct(_v) / _v.DotProduct(_v);
            double ts = tol / _u.GetLength(), tt = tol / _v.GetLength();
            return s >= -ts && s <= 1 + ts && t >= -tt && t <= 1 + tt;
        }

        // Clips the in-plane segment against the rectangle (parametric s, t ranges).
        private bool SegmentOverlapsRectangle(XYZ a, XYZ b)
        {
            double lo = 0, hi = 1;
            foreach (var axis in new[] { _u, _v })
            {
                var l2 = axis.DotProduct(axis);
                var s0 = (a - _p0).DotProduct(axis) / l2;
                var ds = (b - a).DotProduct(axis) / l2;
                if (Math.Abs(ds) < 1e-15)
                {
                    if (s0 < -1e-9 || s0 > 1 + 1e-9)
                        return false;
                    continue;
                }
                var t0 = (0 - s0) / ds;
                var t1 = (1 - s0) / ds;
                lo = Math.Max(lo, Math.Min(t0, t1));
                hi = Math.Min(hi, Math.Max(t0, t1));
            }
            return lo <= hi + 1e-9;
        }
    }

    public class Edge
    {
        private readonly Curve _curve;
        internal Edge(Curve curve) { _curve = curve; }
        public Curve AsCurve() => _curve;
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> _items = new List<Face>();
        public int Size => _items.Count;
        internal void Append(Face face) => _items.Add(face);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> _items = new List<Edge>();
        public int Size => _items.Count;
        internal void Append(Edge edge) => _items.Add(edge);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) => solid.Transformed(transform);
    }

    public static class GeometryCreationUtilities
    {
        // Extrudes the bounding rectangle of the profile along the direction.
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            // The result is always a box aligned with the axes, spanning the extremes of the
            // profile's end points and their moved copies. A tilted direction or a profile that is
            // not a rectangle still gives this box. Revit builds the real extrusion and throws on
            // loops that are not closed; no such check is made here.
            var points = profileLoops.SelectMany(l => l).SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            var top = points.Select(p => p + extrusionDir.Normalize() * extrusionDist).ToList();
            var all = points.Concat(top).ToList();
            return Solid.Box(new XYZ(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z)), new XYZ(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z)), ElementId.InvalidElementId);
        }
    }
}
