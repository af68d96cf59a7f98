// Stand-in for the Revit host (not Revit itself): points, transforms and curves with real math.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ o) => this + o;
        public XYZ Subtract(XYZ o) => this - o;
        public XYZ Multiply(double d) => this * d;
        public XYZ Negate() => -this;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize()
        {
            var l = GetLength();
            return l < 1e-12 ? Zero : this / l;
        }
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double AngleTo(XYZ o)
        {
            var l = GetLength() * o.GetLength();
            if (l < 1e-18)
                return 0;
            return Math.Atan2(CrossProduct(o).GetLength(), DotProduct(o));
        }
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => Math.Abs(X - o.X) <= tolerance && Math.Abs(Y - o.Y) <= tolerance && Math.Abs(Z - o.Z) <= tolerance;
        public override string ToString() => $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})";
    }

    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        internal Transform(XYZ origin, XYZ x, XYZ y, XYZ z)
        {
            Origin = origin;
            BasisX = x;
            BasisY = y;
            BasisZ = z;
        }

        /// <summary>
        /// Identity, Translation, Rotation, OfVector and Multiply are internal here. Revit exposes
        /// Transform.Identity, CreateTranslation, CreateRotationAtPoint, OfVector and Multiply as
        /// public members, so code using this stub can build transforms only through the copy
        /// constructor and the property setters.
        /// </summary>
        internal static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        internal static Transform Translation(XYZ v) => new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        internal static Transform Rotation(XYZ point, XYZ axis, double angle)
        {
            var u = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            // Snap the usual quarter turns so unit vectors stay exact.
            if (Math.Abs(c) < 1e-15) c = 0;
            if (Math.Abs(s) < 1e-15) s = 0;
            XYZ Rot(XYZ v) => v * c + u.CrossProduct(v) * s + u * (u.DotProduct(v) * (1 - c));
            var r = new Transform(XYZ.Zero, Rot(XYZ.BasisX), Rot(XYZ.BasisY), Rot(XYZ.BasisZ));
            r.Origin = point - r.OfVector(point);
            return r;
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ get_Basis(int index) => index == 0 ? BasisX : index == 1 ? BasisY : BasisZ;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        internal XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        internal Transform Multiply(Transform right) => new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public Transform Inverse
        {
            get
            {
                // Rows of the inverse of the 3x3 part via cofactors.
                XYZ a = BasisX, b = BasisY, c = BasisZ;
                var det = a.DotProduct(b.CrossProduct(c));
                var r0 = b.CrossProduct(c) / det;
                var r1 = c.CrossProduct(a) / det;
                var r2 = a.CrossProduct(b) / det;
                var x = new XYZ(r0.X, r1.X, r2.X);
                var y = new XYZ(r0.Y, r1.Y, r2.Y);
                var z = new XYZ(r0.Z, r1.Z, r2.Z);
                var inv = new Transform(XYZ.Zero, x, y, z);
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }
    }

    public class GeometryObject
    {
        public Visibility Visibility { get; internal set; } = Visibility.Visible;
        public ElementId GraphicsStyleId { get; internal set; } = ElementId.InvalidElementId;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public abstract double Distance(XYZ point);
        public Reference Reference { get; internal set; }
        internal abstract Curve Transformed(Transform t);
    }

    public class Line : Curve
    {
        private readonly XYZ _p0;
        private readonly XYZ _p1;

        private Line(XYZ p0, XYZ p1)
        {
            _p0 = p0;
            _p1 = p1;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // Lines down to 1e-9 feet are accepted here, and shorter ones get an
            // ArgumentException. Revit instead rejects any line shorter than its short-curve
            // tolerance (Application.ShortCurveTolerance), with an ArgumentsInconsistentException.
            if (endpoint1.DistanceTo(endpoint2) < 1e-9)
                throw new Exceptions.ArgumentException("The curve length is too small.");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Direction => (_p1 - _p0).Normalize();
        public override XYZ GetEndPoint(int index) => index == 0 ? _p0 : _p1;
        public override double Length => _p0.DistanceTo(_p1);

        public override double Distance(XYZ point)
        {
            var d = _p1 - _p0;
            var t = Math.Max(0, Math.Min(1, (point - _p0).DotProduct(d) / d.DotProduct(d)));
            return point.DistanceTo(_p0 + d * t);
        }

        internal override Curve Transformed(Transform t) => new Line(t.OfPoint(_p0), t.OfPoint(_p1));
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();
        /// <summary>
        /// The curves are kept as given, with no check that each one ends where the next begins.
        /// Revit's CurveLoop.Create throws when the curves are not contiguous.
        /// </summary>
        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            loop._curves.AddRange(curves);
            return loop;
        }
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public class Point : GeometryObject
    {
        private XYZ _coord;
        /// <summary>
        /// The coordinate is stored but never exposed, unlike Revit's Point, which returns it
        /// through its public Coord property.
        /// </summary>
        public static Point Create(XYZ coord) => new Point { _coord = coord };
    }

    public enum Visibility
    {
        Invisible = 0,
        Visible = 1
    }

    public enum SetComparisonResult
    {
        LeftEmpty = 2,
        RightEmpty = 4,
        Superset = 8,
        Subset = 16,
        Overlap = 32,
        Disjoint = 64,
        Equal = 128
    }

    public class Options
    {
    }
}
