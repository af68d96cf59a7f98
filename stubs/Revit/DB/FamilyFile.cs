// Stand-in for the Revit host (not Revit itself): reads the plain-text family files that stand in for .rfa files.
using System.Globalization;

namespace Autodesk.Revit.DB
{
    // Family file format (one item per line, fields separated by TABs; empty lines and lines starting with '#' ignored):
    //   part<TAB>fitting|elbow|tee|union|cap|transition   part type; "fitting" is the straight
    //   bend<TAB>horizontal|inside|outside                 elbows only: the leg of connector 2 goes to local +Y, +Z or -Z
    //   reach<TAB><mm>                                     elbow/tee: axis-to-connector distance beyond half the width; transition: length
    //   length<TAB><guid>                                  straight only: the shared Length parameter that places connector 2
    //   clearance<TAB><mm><TAB><guid>                      depth of the "Braroren_Clearance Area" box on the cover side (local +Z), and
    //                                                      the integer parameter that moves it to the other side (local -Z) when 1
    //   type<TAB><name>                                    a type of the family (none: one type named as the family)
    //   param<TAB>instance|type<TAB><guid or ->TAB><name><TAB>TEXT|INTEGER|LENGTH|NUMBER<TAB><value>
    //                                                      a parameter (guid = shared parameter; LENGTH values in mm)
    // Local layout (feet; W/H = the "Cable Tray Width"/"Cable Tray Height" instance parameters, A = reach + W/2):
    //   straight 1 at 0 and 2 at (Length,0,0); union 1 and 2 both at 0; cap 1 at 0; transition 1 at 0 and 2 at (reach,0,0);
    //   elbow 1 at (-A,0,0) and 2 at A along its bend leg; tee 1 at (-A,0,0), 2 (branch) at (0,A,0), 3 at (A,0,0).
    //   Connector frames: BasisZ outward, BasisY = local +Z (the cover side) except on vertical legs, BasisX = BasisY x BasisZ.
    // A straight may have a type catalogue beside it (same name, .txt, ';'-separated, header row first, column 0 the type name).
    internal class FamilyFile
    {
        public string Path { get; private set; }
        public string Name { get; private set; }
        public string Part { get; private set; } = "fitting";
        public string Bend { get; private set; } = "horizontal";
        public double Reach { get; private set; } = 100 / 304.8;
        public Guid LengthGuid { get; private set; }
        public double Clearance { get; private set; }
        public Guid FlipGuid { get; private set; }
        public List<string> TypeNames { get; } = new List<string>();
        public List<Parameter> InstanceParameters { get; } = new List<Parameter>();
        public List<Parameter> TypeParameters { get; } = new List<Parameter>();

        public IEnumerable<int> ConnectorIds =>
            Part == "tee" ? new[] { 1, 2, 3 } : Part == "cap" ? new[] { 1 } : new[] { 1, 2 };

        public static FamilyFile Read(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            if (!File.Exists(full))
                throw new Exceptions.ArgumentException($"The family file '{path}' does not exist.");
            var file = new FamilyFile { Path = full, Name = System.IO.Path.GetFileNameWithoutExtension(full) };
            foreach (var raw in File.ReadAllLines(full))
            {
                var line = raw.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var f = line.Split('\t');
                switch (f[0])
                {
                    case "part": file.Part = f[1]; break;
                    case "bend": file.Bend = f[1]; break;
                    case "reach": file.Reach = Mm(f[1]); break;
                    case "length": file.LengthGuid = new Guid(f[1]); break;
                    case "clearance":
                        file.Clearance = Mm(f[1]);
                        file.FlipGuid = new Guid(f[2]);
                        break;
                    case "type": file.TypeNames.Add(f[1]); break;
                    case "param": file.AddParameter(f); break;
                    default: throw new Exceptions.InvalidOperationException($"Unknown line in family file '{path}': {line}");
                }
            }
            if (file.TypeNames.Count == 0)
                file.TypeNames.Add(file.Name);
            return file;
        }

        private static double Mm(string text) => double.Parse(text, CultureInfo.InvariantCulture) / 304.8;

        private void AddParameter(string[] f)
        {
            var guid = f[2] == "-" ? Guid.Empty : new Guid(f[2]);
            var definition = guid == Guid.Empty ? (Definition)new InternalDefinition(BuiltInParameter.INVALID, f[3]) : new ExternalDefinition(guid, f[3], false);
            var (type, value) = Parse(f[4], f.Length > 5 ? f[5] : null);
            (f[1] == "type" ? TypeParameters : InstanceParameters).Add(new Parameter(null, definition, type, value, false, guid));
        }

        private static (StorageType, object) Parse(string dataType, string text)
        {
            var empty = string.IsNullOrEmpty(text);
            switch (dataType)
            {
                case "INTEGER": return (StorageType.Integer, empty ? 0 : int.Parse(text, CultureInfo.InvariantCulture));
                case "LENGTH": return (StorageType.Double, empty ? 0.0 : Mm(text));
                case "NUMBER": return (StorageType.Double, empty ? 0.0 : double.Parse(text, CultureInfo.InvariantCulture));
                default: return (StorageType.String, text ?? string.Empty);
            }
        }

        public List<string[]> ReadCatalogue()
        {
            var path = System.IO.Path.ChangeExtension(Path, ".txt");
            if (!File.Exists(path))
                return null;
            return File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => l.Split(';')).ToList();
        }

        // Sets a type parameter from a catalogue cell whose header is "Name##TYPE##UNITS".
        public static void SetFromCatalogue(Parameter parameter, string header, string value)
        {
            if (parameter == null)
                return;
            var parts = header.Split(new[] { "##" }, StringSplitOptions.None);
            if (parameter.StorageType == StorageType.String)
                parameter.RawValue = value;
            else if (parameter.StorageType == StorageType.Integer && int.TryParse(value, out var i))
                parameter.RawValue = i;
            else if (parameter.StorageType == StorageType.Double && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                parameter.RawValue = parts.Length > 2 && parts[2].ToUpperInvariant() == "MILLIMETERS" ? d / 304.8 : d;
        }

        private static double Width(FamilyInstance i) => i.ParameterDouble("Cable Tray Width");
        private static double Height(FamilyInstance i) => i.ParameterDouble("Cable Tray Height");

        private static readonly XYZ Up = XYZ.BasisZ;

        // The frame of a connector pointing along dir in the family's local coordinates.
        private static Transform Frame(XYZ origin, XYZ dir)
        {
            var y = Math.Abs(dir.Z) > 0.5 ? new XYZ(-dir.Z, 0, 0) : Up;
            return new Transform(origin, y.CrossProduct(dir), y, dir);
        }

        public Transform LocalConnectorFrame(FamilyInstance instance, int id)
        {
            var a = Reach + Width(instance) / 2;
            switch (Part)
            {
                case "union":
                case "cap":
                    return Frame(XYZ.Zero, id == 1 ? -XYZ.BasisX : XYZ.BasisX);
                case "tee":
                    return id == 1 ? Frame(new XYZ(-a, 0, 0), -XYZ.BasisX) : id == 3 ? Frame(new XYZ(a, 0, 0), XYZ.BasisX) : Frame(new XYZ(0, a, 0), XYZ.BasisY);
                case "elbow":
                    if (id == 1)
                        return Frame(new XYZ(-a, 0, 0), -XYZ.BasisX);
                    var leg = Bend == "inside" ? XYZ.BasisZ : Bend == "outside" ? -XYZ.BasisZ : XYZ.BasisY;
                    return Frame(leg * a, leg);
                case "transition":
                    return id == 1 ? Frame(XYZ.Zero, -XYZ.BasisX) : Frame(new XYZ(Reach, 0, 0), XYZ.BasisX);
                default:
                    return id == 1 ? Frame(XYZ.Zero, -XYZ.BasisX) : Frame(new XYZ(instance.ParameterDouble(LengthGuid), 0, 0), XYZ.BasisX);
            }
        }

        // The body box (bounding box of the connector cross-sections) and the clearance box on the cover side.
        public List<GeometryObject> LocalSolids(FamilyInstance instance)
        {
            double w = Width(instance), h = Height(instance);
            var corners = new List<XYZ>();
            foreach (var id in ConnectorIds)
            {
                var f = LocalConnectorFrame(instance, id);
                foreach (var sx in new[] { -0.5, 0.5 })
                    foreach (var sy in new[] { -0.5, 0.5 })
                        corners.Add(f.Origin + f.BasisX * (sx * w) + f.BasisY * (sy * h));
            }
            var min = new XYZ(corners.Min(c => c.X), corners.Min(c => c.Y), corners.Min(c => c.Z));
            var max = new XYZ(corners.Max(c => c.X), corners.Max(c => c.Y), corners.Max(c => c.Z));
            if (max.X - min.X < 10 / 304.8)
                max = new XYZ(min.X + 10 / 304.8, max.Y, max.Z);
            var result = new List<GeometryObject> { Solid.Box(min, max, ElementId.InvalidElementId) };
            var style = instance.Document.Elements.OfType<GraphicsStyle>().FirstOrDefault(s => s.Name == "Braroren_Clearance Area");
            if (Clearance > 0 && style != null)
            {
                var flipped = instance.get_Parameter(FlipGuid)?.AsInteger() == 1;
                var box = flipped
                    ? Solid.Box(new XYZ(min.X, min.Y, min.Z - Clearance), new XYZ(max.X, max.Y, min.Z), style.Id)
                    : Solid.Box(new XYZ(min.X, min.Y, max.Z), new XYZ(max.X, max.Y, max.Z + Clearance), style.Id);
                result.Add(box);
            }
            return result;
        }
    }
}
