// Stand-in for the Revit host (not Revit itself): families, their types and instances, and family loading.
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Family : Element
    {
        internal Family(Document document, FamilyFile file) : base(document, BuiltInCategory.OST_CableTrayFitting)
        {
            File = file;
        }

        internal FamilyFile File { get; }
        internal override bool NameTaken(string name) => Document.Elements.OfType<Family>().Any(f => f != this && f.Name == name);

        public ISet<ElementId> GetFamilySymbolIds() =>
            new SortedSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        private bool _active;

        internal FamilySymbol(Family family) : base(family.Document, BuiltInCategory.OST_CableTrayFitting)
        {
            Family = family;
        }

        public Family Family { get; }
        public override string FamilyName => Family.Name;
        public bool IsActive => _active;

        public void Activate()
        {
            Document.Modify(this, () => _active = false);
            _active = true;
        }

        internal override bool DependsOn(Element other) => other == Family;

        internal override Element CreateCopy()
        {
            var copy = new FamilySymbol(Family);
            copy._active = _active;
            return copy;
        }
    }

    public class FamilyInstance : Instance
    {
        private readonly LocationPoint _location;
        private readonly List<Connector> _connectors = new List<Connector>();

        internal FamilyInstance(FamilySymbol symbol, Transform placement, ElementId levelId) : base(symbol.Document, BuiltInCategory.OST_CableTrayFitting)
        {
            TypeId = symbol.Id;
            LevelId = levelId;
            Placement = placement;
            InitName(symbol.Name);
            _location = new LocationPoint(this);
            MEPModel = new MEPModel(this);
            foreach (var p in File.InstanceParameters)
                Parameters.Add(p.CloneFor(this));
            foreach (var id in File.ConnectorIds)
                _connectors.Add(new Connector(this, id));
        }

        internal Transform Placement { get; private set; }
        internal FamilySymbol Symbol => (FamilySymbol)Document.GetElement(TypeId);
        internal FamilyFile File => Symbol.Family.File;
        public MEPModel MEPModel { get; }
        public Transform GetTransform() => new Transform(Placement);
        public Element SuperComponent => null;
        public override Location Location => _location;
        internal override IEnumerable<Connector> AllConnectors => _connectors;

        internal double ParameterDouble(string name) => LookupParameter(name)?.AsDouble() ?? 0;
        internal double ParameterDouble(Guid guid) => get_Parameter(guid)?.AsDouble() ?? 0;

        internal override Transform ConnectorFrame(int id) => Placement.Multiply(File.LocalConnectorFrame(this, id));

        internal override void ApplyTransform(Transform transform) => Placement = transform.Multiply(Placement);

        internal override Action GeometryUndo()
        {
            var old = Placement;
            return () => Placement = old;
        }

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            if (!(Document.GetElement(typeId) is FamilySymbol symbol))
                throw new Exceptions.ArgumentException("typeId is not a family type.");
            var oldParameters = Parameters.ToList();
            var oldType = TypeId;
            Document.Modify(this, () =>
            {
                Parameters.Clear();
                Parameters.AddRange(oldParameters);
                TypeId = oldType;
            });
            TypeId = typeId;
            Parameters.Clear();
            foreach (var p in symbol.Family.File.InstanceParameters)
            {
                var q = p.CloneFor(this);
                var kept = oldParameters.FirstOrDefault(o => o.SameDefinition(q));
                if (kept != null)
                    q.RawValue = kept.RawValue;
                Parameters.Add(q);
            }
            return Id;
        }

        public override GeometryElement get_Geometry(Options options)
        {
            var local = File.LocalSolids(this);
            return new GeometryElement(new List<GeometryObject> { new GeometryInstance(local, Placement) });
        }

        internal override Element CreateCopy()
        {
            var copy = new FamilyInstance(Symbol, Placement, LevelId);
            CopyDataTo(copy);
            return copy;
        }
    }

    public partial class Document
    {
        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            var file = FamilyFile.Read(filename);
            family = FindFamily(file.Name);
            if (family != null)
            {
                if (familyLoadOptions == null || !familyLoadOptions.OnFamilyFound(false, out _))
                    return false;
                return true;
            }
            family = AddFamily(file);
            foreach (var typeName in file.TypeNames)
                AddSymbol(family, typeName, null);
            return true;
        }

        public bool LoadFamilySymbol(string filename, string symbolName, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            symbol = null;
            var file = FamilyFile.Read(filename);
            var catalogue = file.ReadCatalogue();
            string[] row = null;
            if (catalogue != null)
            {
                row = catalogue.Skip(1).FirstOrDefault(r => r[0] == symbolName);
                if (row == null)
                    return false;
            }
            else if (!file.TypeNames.Contains(symbolName))
            {
                return false;
            }

            var family = FindFamily(file.Name) ?? AddFamily(file);
            if (family.GetFamilySymbolIds().Select(GetElement).Any(s => s.Name == symbolName))
                return false;
            symbol = AddSymbol(family, symbolName, row == null ? null : catalogue[0].Zip(row, (h, v) => (h, v)));
            return true;
        }

        private Family FindFamily(string name) => Elements.OfType<Family>().FirstOrDefault(f => f.Name == name);

        private Family AddFamily(FamilyFile file)
        {
            var family = new Family(this, file);
            family.InitName(file.Name);
            AddElement(family);
            foreach (var p in file.InstanceParameters.Concat(file.TypeParameters).Where(p => p.IsShared))
                if (!Elements.OfType<SharedParameterElement>().Any(s => s.GuidValue == p.Guid))
                    AddElement(new SharedParameterElement(this, p.Guid, p.Definition.Name));
            return family;
        }

        private FamilySymbol AddSymbol(Family family, string name, IEnumerable<(string header, string value)> catalogueRow)
        {
            var symbol = new FamilySymbol(family);
            symbol.InitName(name);
            foreach (var p in family.File.TypeParameters)
                symbol.Parameters.Add(p.CloneFor(symbol));
            symbol.AddBuiltIn(BuiltInParameter.ALL_MODEL_MANUFACTURER, StorageType.String, string.Empty, "Manufacturer");
            if (catalogueRow != null)
                foreach (var (header, value) in catalogueRow.Skip(1))
                    FamilyFile.SetFromCatalogue(symbol.LookupParameter(header.Split(new[] { "##" }, StringSplitOptions.None)[0]), header, value);
            return AddElement(symbol);
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;

    public class Document
    {
        private readonly DB.Document _document;

        internal Document(DB.Document document) { _document = document; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (symbol == null || !symbol.IsValidObject)
                throw new Exceptions.ArgumentException("symbol is not valid.");
            if (!symbol.IsActive)
                throw new Exceptions.ArgumentException("The symbol is not active.");
            var placement = Transform.Translation(location);
            return _document.AddElement(new FamilyInstance(symbol, placement, level?.Id ?? ElementId.InvalidElementId));
        }

        // Joins two coincident, opposite tray ends with the tray type's union fitting.
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2)
        {
            if (connector1 == null || connector2 == null || connector1.Origin.DistanceTo(connector2.Origin) > 1e-6)
                throw new Exceptions.ArgumentException("The connectors are not coincident.");
            if (connector1.CoordinateSystem.BasisZ.DotProduct(connector2.CoordinateSystem.BasisZ) > -1 + 1e-6)
                throw new Exceptions.ArgumentException("The connectors are not opposite.");
            var symbol = FittingSymbol(connector1, BuiltInParameter.RBS_CABLETRAY_CROSS_TYPE) ?? FittingSymbol(connector2, BuiltInParameter.RBS_CABLETRAY_CROSS_TYPE)
                ?? throw new Exceptions.InvalidOperationException("The cable tray type has no union fitting.");
            if (connector1.IsConnectedTo(connector2))
                connector1.DisconnectFrom(connector2);
            var union = PlaceFitting(symbol, FacingPlacement(connector1), connector1);
            union.MEPModel.ConnectorManager.Lookup(1).ConnectTo(connector1);
            union.MEPModel.ConnectorManager.Lookup(2).ConnectTo(connector2);
            return union;
        }

        // Inserts a 90 degree elbow between two free tray ends whose axes meet, trimming or extending the trays.
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            if (!(connector1?.Owner is MEPCurve tray1) || !(connector2?.Owner is MEPCurve tray2) || tray1 == tray2)
                throw new Exceptions.InvalidOperationException("Elbows join the ends of two different cable trays.");
            if (connector1.IsConnected || connector2.IsConnected)
                throw new Exceptions.InvalidOperationException("The connectors are already in use.");
            var f1 = connector1.CoordinateSystem;
            var f2 = connector2.CoordinateSystem;
            var corner = AxisIntersection(f1.Origin, f1.BasisZ, f2.Origin, f2.BasisZ)
                ?? throw new Exceptions.InvalidOperationException("The tray axes do not meet.");
            var u1 = (tray1.OtherEnd(connector1) - corner).Normalize();
            var u2 = (tray2.OtherEnd(connector2) - corner).Normalize();
            if (Math.Abs(u1.DotProduct(u2)) > 1e-6)
                throw new Exceptions.InvalidOperationException("Only right-angle elbows can be created.");

            // The reference tray is the more horizontal one; its up direction is the fitting's local Z.
            var swap = Math.Abs(u1.Z) > Math.Abs(u2.Z) + 1e-9;
            var (ra, rb, ua, ub) = swap ? (connector2, connector1, u2, u1) : (connector1, connector2, u1, u2);
            var up = ra.CoordinateSystem.BasisY.Negate();
            BuiltInParameter bip;
            Transform placement;
            Connector first, second;
            if (Math.Abs(ua.CrossProduct(ub).Normalize().DotProduct(up)) > 1 - 1e-6)
            {
                bip = BuiltInParameter.RBS_CABLETRAY_ELBOW_HORIZONTAL_TYPE;
                // Local -X toward the first tray, +Y toward the second, +Z up.
                if (ua.Negate().CrossProduct(ub).DotProduct(up) > 0)
                {
                    placement = new Transform(corner, ua.Negate(), ub, up);
                    (first, second) = (ra, rb);
                }
                else
                {
                    placement = new Transform(corner, ub.Negate(), ua, up);
                    (first, second) = (rb, ra);
                }
            }
            else if (Math.Abs(ub.DotProduct(up)) > 1 - 1e-6)
            {
                bip = ub.DotProduct(up) > 0 ? BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_INSIDE_TYPE : BuiltInParameter.RBS_CABLETRAY_ELBOW_VERTICAL_UP_OUTSIDE_TYPE;
                placement = new Transform(corner, ua.Negate(), up.CrossProduct(ua.Negate()), up);
                (first, second) = (ra, rb);
            }
            else
            {
                throw new Exceptions.InvalidOperationException("The trays are rotated against each other.");
            }

            var symbol = FittingSymbol(ra, bip) ?? throw new Exceptions.InvalidOperationException("The cable tray type has no fitting for this elbow.");
            var elbow = PlaceFitting(symbol, placement, ra, bip != BuiltInParameter.RBS_CABLETRAY_ELBOW_HORIZONTAL_TYPE);
            var c1 = elbow.MEPModel.ConnectorManager.Lookup(1);
            var c2 = elbow.MEPModel.ConnectorManager.Lookup(2);
            ((MEPCurve)first.Owner).MoveEnd(first, c1.Origin);
            ((MEPCurve)second.Owner).MoveEnd(second, c2.Origin);
            ((MEPCurve)second.Owner).SetUp(c2.CoordinateSystem.BasisY);
            c1.ConnectTo(first);
            c2.ConnectTo(second);
            return elbow;
        }

        private static XYZ AxisIntersection(XYZ p1, XYZ d1, XYZ p2, XYZ d2)
        {
            var n = d1.CrossProduct(d2);
            var nn = n.DotProduct(n);
            if (nn < 1e-12)
                return null;
            var t = (p2 - p1).CrossProduct(d2).DotProduct(n) / nn;
            var s = (p2 - p1).CrossProduct(d1).DotProduct(n) / nn;
            var a = p1 + d1 * t;
            var b = p2 + d2 * s;
            return a.DistanceTo(b) < 1e-6 ? a : null;
        }

        private FamilySymbol FittingSymbol(Connector trayConnector, BuiltInParameter bip)
        {
            var type = _document.GetElement(trayConnector.Owner.GetTypeId()) as CableTrayType;
            return _document.GetElement(type?.get_Parameter(bip)?.AsElementId()) as FamilySymbol;
        }

        // Placement whose local -X connector faces (and touches) the given tray connector, local Z along the tray's up.
        internal static Transform FacingPlacement(Connector trayConnector)
        {
            var f = trayConnector.CoordinateSystem;
            return new Transform(f.Origin, f.BasisZ, f.BasisX.Negate(), f.BasisY.Negate());
        }

        private FamilyInstance PlaceFitting(FamilySymbol symbol, Transform placement, Connector sizeFrom, bool swapSizes = false)
        {
            if (!symbol.IsActive)
                symbol.Activate();
            var fitting = _document.AddElement(new FamilyInstance(symbol, placement, sizeFrom.Owner.LevelId));
            if (sizeFrom.Owner is MEPCurve tray)
            {
                fitting.LookupParameter("Cable Tray Width")?.Set(swapSizes ? tray.Height : tray.Width);
                fitting.LookupParameter("Cable Tray Height")?.Set(swapSizes ? tray.Width : tray.Height);
            }
            return fitting;
        }
    }
}
