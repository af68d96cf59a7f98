// Stand-in for the Revit host (not Revit itself): locations, connectors, cable trays and their types.
using System.Collections;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    public abstract class Location
    {
        internal Location(Element owner) { Owner = owner; }
        internal Element Owner { get; }

        public bool Move(XYZ translation)
        {
            Owner.TransformBy(Transform.Translation(translation));
            return true;
        }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(MEPCurve owner) : base(owner) { }

        public Curve Curve
        {
            get => ((MEPCurve)Owner).CurveValue;
            set => ((MEPCurve)Owner).SetCurve(value);
        }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(FamilyInstance owner) : base(owner) { }
        /// <summary>
        /// Point is read-only in this stub. Revit's LocationPoint also lets Point be set and offers
        /// Rotation and Rotate.
        /// </summary>
        public XYZ Point => ((FamilyInstance)Owner).Placement.Origin;
    }

    public class Reference
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
        }

        public ElementId ElementId { get; }
        public ElementId LinkedElementId => ElementId.InvalidElementId;
        public XYZ GlobalPoint { get; internal set; }
    }

    public class Connector
    {
        internal readonly List<Connector> Partners = new List<Connector>();

        internal Connector(Element owner, int id)
        {
            Owner = owner;
            Id = id;
        }

        public int Id { get; }
        public Element Owner { get; }
        /// <summary>
        /// Every connector reports End in this stub. Revit reports each connector's own type, such
        /// as Curve for connectors along the length of a curve element.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        public bool IsValidObject => Owner.IsValidObject;
        public XYZ Origin => Owner.ConnectorFrame(Id).Origin;
        public Transform CoordinateSystem => Owner.ConnectorFrame(Id);
        public bool IsConnected => Partners.Count > 0;
        public bool IsConnectedTo(Connector connector) => Partners.Contains(connector);

        public ConnectorSet AllRefs
        {
            get
            {
                var set = new ConnectorSet();
                foreach (var p in Partners)
                    set.Insert(p);
                return set;
            }
        }

        public void ConnectTo(Connector connector)
        {
            if (connector == null || connector == this || connector.Owner == Owner)
                throw new Exceptions.ArgumentException("The connector cannot be connected to itself or its own element.");
            if (!IsValidObject || !connector.IsValidObject)
                throw new Exceptions.InvalidOperationException("The connector's element has been deleted.");
            if (Partners.Contains(connector))
                return;
            Owner.Document.Modify(Owner, () => Unlink(connector));
            Owner.Document.Modify(connector.Owner, () => { });
            Partners.Add(connector);
            connector.Partners.Add(this);
        }

        public void DisconnectFrom(Connector connector)
        {
            if (connector == null || !Partners.Contains(connector))
                throw new Exceptions.InvalidOperationException("The connectors are not connected.");
            Owner.Document.Modify(Owner, () =>
            {
                Partners.Add(connector);
                connector.Partners.Add(this);
            });
            Owner.Document.Modify(connector.Owner, () => { });
            Unlink(connector);
        }

        private void Unlink(Connector connector)
        {
            Partners.Remove(connector);
            connector.Partners.Remove(this);
        }
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> _items = new List<Connector>();
        public int Size => _items.Count;

        public void Insert(Connector connector)
        {
            if (!_items.Contains(connector))
                _items.Add(connector);
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ConnectorManager
    {
        private readonly Element _owner;
        internal ConnectorManager(Element owner) { _owner = owner; }

        public ConnectorSet Connectors
        {
            get
            {
                var set = new ConnectorSet();
                foreach (var c in _owner.AllConnectors)
                    set.Insert(c);
                return set;
            }
        }

        public Connector Lookup(int index) => _owner.AllConnectors.FirstOrDefault(c => c.Id == index);
    }

    public class MEPModel
    {
        internal MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
        public ConnectorManager ConnectorManager { get; }
    }

    public class MEPSize
    {
        public MEPSize(double nominalDiameter, double innerDiameter, double outerDiameter, bool usedInSizeLists, bool usedInSizing)
        {
            NominalDiameter = nominalDiameter;
            InnerDiameter = innerDiameter;
            OuterDiameter = outerDiameter;
            UsedInSizeLists = usedInSizeLists;
            UsedInSizing = usedInSizing;
        }

        public double NominalDiameter { get; }
        public double InnerDiameter { get; }
        public double OuterDiameter { get; }
        public bool UsedInSizeLists { get; }
        public bool UsedInSizing { get; }
    }

    public class MEPCurve : Element
    {
        private Curve _curve;
        private XYZ _up = XYZ.BasisZ;
        private readonly List<Connector> _connectors;
        private readonly LocationCurve _location;

        internal MEPCurve(Document document, BuiltInCategory category) : base(document, category)
        {
            _connectors = new List<Connector> { new Connector(this, 0), new Connector(this, 1) };
            _location = new LocationCurve(this);
            ConnectorManager = new ConnectorManager(this);
        }

        public ConnectorManager ConnectorManager { get; }
        public override Location Location => _location;
        public Level ReferenceLevel => Document.GetElement(LevelId) as Level;
        internal Curve CurveValue => _curve;
        internal override IEnumerable<Connector> AllConnectors => _connectors;
        /// <summary>
        /// Width and Height are internal here and give 0 when the parameter is absent. Revit's
        /// MEPCurve exposes Width and Height as public properties.
        /// </summary>
        internal double Width => get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM)?.AsDouble() ?? 0;
        internal double Height => get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)?.AsDouble() ?? 0;

        public double LevelOffset
        {
            get => Math.Min(_curve.GetEndPoint(0).Z, _curve.GetEndPoint(1).Z) - (ReferenceLevel?.ProjectElevation ?? 0);
            set => TransformBy(DB.Transform.Translation(new XYZ(0, 0, value - LevelOffset)));
        }

        // The height direction of the cross-section, kept perpendicular to the axis.
        internal XYZ Up
        {
            get
            {
                var d = ((Line)_curve).Direction;
                var u = _up - d * _up.DotProduct(d);
                if (u.GetLength() < 1e-6)
                    u = XYZ.BasisY - d * XYZ.BasisY.DotProduct(d);
                return u.Normalize();
            }
        }

        internal void InitCurve(Curve curve)
        {
            _curve = curve;
            _up = Math.Abs(((Line)curve).Direction.Z) > 1 - 1e-9 ? XYZ.BasisY : XYZ.BasisZ;
        }

        internal void SetCurve(Curve curve)
        {
            if (!(curve is Line))
                throw new Exceptions.ArgumentException("Only lines are supported.");
            var old = _curve;
            var oldUp = _up;
            Document.Modify(this, () =>
            {
                _curve = old;
                _up = oldUp;
            });
            _up = Up;
            _curve = curve;
        }

        internal override void ApplyTransform(Transform transform)
        {
            _up = transform.OfVector(Up);
            _curve = _curve.Transformed(transform);
        }

        internal override Action GeometryUndo()
        {
            var old = _curve;
            var oldUp = _up;
            return () =>
            {
                _curve = old;
                _up = oldUp;
            };
        }

        // Turns the tray about its axis so that its height direction is up (as a fitting connected to it dictates).
        internal void SetUp(XYZ up)
        {
            if (Up.IsAlmostEqualTo(up))
                return;
            Document.Modify(this, GeometryUndo());
            _up = up;
        }

        internal XYZ OtherEnd(Connector connector) => _curve.GetEndPoint(1 - connector.Id);

        // Moves one end of the curve (trim or extend), keeping the other.
        internal void MoveEnd(Connector connector, XYZ point)
        {
            var other = OtherEnd(connector);
            if (point.DistanceTo(other) < 1e-6 || (point - other).DotProduct(connector.Origin - other) <= 0)
                throw new Exceptions.InvalidOperationException("The cable tray is too short for the fitting.");
            SetCurve(connector.Id == 0 ? Line.CreateBound(point, other) : Line.CreateBound(other, point));
        }

        internal void CopyGeometryFrom(MEPCurve other)
        {
            _curve = other._curve;
            _up = other._up;
        }

        // Connector frames: BasisZ outward along the axis, BasisY against the height direction, BasisX = BasisY x BasisZ.
        internal override Transform ConnectorFrame(int id)
        {
            var p = _curve.GetEndPoint(id);
            var z = (_curve.GetEndPoint(id) - _curve.GetEndPoint(1 - id)).Normalize();
            var y = Up.Negate();
            return new Transform(p, y.CrossProduct(z), y, z);
        }
    }

    public class CableTrayConduitBase : MEPCurve
    {
        internal CableTrayConduitBase(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public class MEPCurveType : ElementType
    {
        internal MEPCurveType(Document document, BuiltInCategory? category) : base(document, category) { }
    }

    public class CableTrayConduitBaseType : MEPCurveType
    {
        internal CableTrayConduitBaseType(Document document, BuiltInCategory? category) : base(document, category) { }
    }

    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            Get(document, elementId).TransformBy(Transform.Translation(translation));

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            Get(document, elementId).TransformBy(Transform.Rotation(axis.GetEndPoint(0), axis.GetEndPoint(1) - axis.GetEndPoint(0), angle));

        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation) =>
            CopyElements(document, new List<ElementId> { elementToCopy }, document, Transform.Translation(translation), null);

        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            // Only copies within one document work in this stub, and the options argument is
            // ignored. Revit's CopyElements also copies between documents and uses
            // CopyPasteOptions to handle duplicate type names.
            if (sourceDocument != destinationDocument)
                throw new Exceptions.InvalidOperationException("The stand-in copies only within one document.");
            var result = new List<ElementId>();
            foreach (var id in elementsToCopy)
            {
                var copy = Get(sourceDocument, id).CreateCopy();
                destinationDocument.AddElement(copy);
                if (transform != null)
                    copy.ApplyTransform(transform);
                result.Add(copy.Id);
            }
            return result;
        }

        private static Element Get(Document document, ElementId id) =>
            document.GetElement(id) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
    }

    public class CopyPasteOptions
    {
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : CableTrayConduitBase
    {
        internal CableTray(Document document) : base(document, BuiltInCategory.OST_CableTray)
        {
            AddBuiltIn(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, StorageType.Double, 50 / 304.8, "Width");
            AddBuiltIn(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, StorageType.Double, 50 / 304.8, "Height");
            AddBuiltIn(BuiltInParameter.CURVE_ELEM_LENGTH, StorageType.Double, null, "Length", true).Getter = () => CurveValue.Length;
            AddBuiltIn(BuiltInParameter.ALL_MODEL_MARK, StorageType.String, null, "Mark");
        }

        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            if (!(document.GetElement(cableTrayType) is CableTrayType type))
                throw new Exceptions.ArgumentException("cableTrayType is not a cable tray type.");
            if (!(document.GetElement(levelId) is Level))
                throw new Exceptions.ArgumentException("levelId is not a level.");
            var tray = new CableTray(document);
            tray.InitCurve(Line.CreateBound(startPoint, endPoint));
            tray.TypeId = type.Id;
            tray.LevelId = levelId;
            tray.InitName(type.Name);
            return document.AddElement(tray);
        }

        internal override Element CreateCopy()
        {
            var copy = new CableTray(Document);
            CopyDataTo(copy);
            copy.CopyGeometryFrom(this);
            return copy;
        }
    }

    public class CableTrayType : CableTrayConduitBaseType
    {
        private static readonly BuiltInParameter[] FittingParameters =
        {
            BuiltInParameter.RBS_CABLETRAY_ELBOW_HORIZONTAL_TYPE, BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_INSIDE_TYPE,
            BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_OUTSIDE_TYPE, BuiltInParameter.RBS_CABLETRAY_TEE_TYPE,
            BuiltInParameter.RBS_CABLETRAY_CROSS_TYPE, BuiltInParameter.RBS_CABLETRAY_REDUCER_TYPE
        };

        internal CableTrayType(Document document, bool withFitting) : base(document, BuiltInCategory.OST_CableTray)
        {
            IsWithFitting = withFitting;
            if (withFitting)
                foreach (var bip in FittingParameters)
                    AddBuiltIn(bip, StorageType.ElementId, ElementId.InvalidElementId);
            AddBuiltIn(BuiltInParameter.ALL_MODEL_MANUFACTURER, StorageType.String, string.Empty, "Manufacturer");
        }

        public bool IsWithFitting { get; }
        public override string FamilyName => IsWithFitting ? "Cable Tray with Fittings" : "Cable Tray without Fittings";
        internal override Element CreateCopy() => new CableTrayType(Document, IsWithFitting);
    }

    public class CableTraySizes
    {
        private readonly Document _document;
        internal readonly List<MEPSize> Sizes = new List<MEPSize>();

        private CableTraySizes(Document document) { _document = document; }

        /// <summary>
        /// Only Contains and AddSize are offered here. Revit's CableTraySizes also counts,
        /// enumerates and removes sizes.
        /// </summary>
        public static CableTraySizes GetCableTraySizes(Document document) => document.TraySizes ??= new CableTraySizes(document);
        public bool Contains(double nominalSize) => Sizes.Any(s => Math.Abs(s.NominalDiameter - nominalSize) < 1e-9);

        public void AddSize(MEPSize size)
        {
            if (Contains(size.NominalDiameter))
                throw new Exceptions.ArgumentException("The size already exists.");
            _document.Modify(null, () => Sizes.Remove(size));
            Sizes.Add(size);
        }
    }
}
