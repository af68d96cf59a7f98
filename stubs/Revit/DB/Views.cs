// Stand-in for the Revit host (not Revit itself): views, the element collector and the small debug-only element kinds.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        internal readonly HashSet<ElementId> HiddenIds = new HashSet<ElementId>();
        internal readonly Dictionary<ElementId, OverrideGraphicSettings> Overrides = new Dictionary<ElementId, OverrideGraphicSettings>();

        internal View(Document document, ViewType viewType) : base(document, BuiltInCategory.OST_Views)
        {
            ViewType = viewType;
        }

        public ViewType ViewType { get; }
        public Level GenLevel { get; internal set; }

        public void HideElements(ICollection<ElementId> elementIds)
        {
            // Any ids are accepted, including ones that cannot be hidden, unlike Revit, which
            // throws for such elements.
            var added = elementIds.Where(id => !HiddenIds.Contains(id)).ToList();
            Document.Modify(this, () => added.ForEach(id => HiddenIds.Remove(id)));
            added.ForEach(id => HiddenIds.Add(id));
        }

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            Overrides.TryGetValue(elementId, out var old);
            Document.Modify(this, () =>
            {
                if (old == null)
                    Overrides.Remove(elementId);
                else
                    Overrides[elementId] = old;
            });
            Overrides[elementId] = overrideGraphicSettings;
        }
    }

    public class ViewPlan : View
    {
        internal ViewPlan(Document document, ViewType viewType, Level level) : base(document, viewType)
        {
            GenLevel = level;
        }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class OverrideGraphicSettings
    {
        internal bool Halftone;
        internal Color ProjectionLineColor;
        internal int ProjectionLineWeight = -1;

        public OverrideGraphicSettings SetHalftone(bool halftone)
        {
            Halftone = halftone;
            return this;
        }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public OverrideGraphicSettings SetProjectionLineWeight(int weight)
        {
            ProjectionLineWeight = weight;
            return this;
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public abstract class ElementQuickFilter : ElementFilter
    {
    }

    public class BoundingBoxContainsPointFilter : ElementQuickFilter
    {
        private readonly XYZ _point;
        public BoundingBoxContainsPointFilter(XYZ point) { _point = point; }

        /// <summary>
        /// Revit tests the element's bounding box; this stub builds the box only from connector
        /// origins and a location point, with a 1e-9 margin. An element with neither never passes,
        /// whatever its geometry.
        /// </summary>
        internal override bool Passes(Element element)
        {
            var points = element.AllConnectors.Select(c => c.Origin).ToList();
            if (element.Location is LocationPoint lp)
                points.Add(lp.Point);
            if (points.Count == 0)
                return false;
            return _point.X >= points.Min(p => p.X) - 1e-9 && _point.X <= points.Max(p => p.X) + 1e-9
                && _point.Y >= points.Min(p => p.Y) - 1e-9 && _point.Y <= points.Max(p => p.Y) + 1e-9
                && _point.Z >= points.Min(p => p.Z) - 1e-9 && _point.Z <= points.Max(p => p.Z) + 1e-9;
        }
    }

    // Without any filter it yields every live element (Revit would throw; the stand-in lists the model this way).
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { _document = document; }

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            _filters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category != null && e.Category.Id.IntegerValue == (int)category);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);
        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => _document.Elements.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DirectShape : Element
    {
        private List<GeometryObject> _shape = new List<GeometryObject>();

        private DirectShape(Document document, BuiltInCategory category) : base(document, category) { }

        /// <summary>
        /// The category id is cast without checking that a direct shape may use it, a check that
        /// Revit makes.
        /// </summary>
        public static DirectShape CreateElement(Document document, ElementId categoryId) =>
            document.AddElement(new DirectShape(document, (BuiltInCategory)categoryId.IntegerValue));

        public void SetShape(IList<GeometryObject> shape)
        {
            var old = _shape;
            Document.Modify(this, () => _shape = old);
            _shape = shape.ToList();
        }
    }

    public class Wall : HostObject
    {
        private Wall(Document document) : base(document, BuiltInCategory.OST_Walls) { }

        /// <summary>
        /// The curve and the structural flag are ignored here; Revit places the wall along the
        /// curve.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural) =>
            document.AddElement(new Wall(document) { LevelId = levelId });
    }

    public class RevitLinkInstance : Instance
    {
        private RevitLinkInstance(Document document) : base(document, null) { }
        /// <summary>
        /// Always null here; Revit returns the linked document when the link is loaded.
        /// </summary>
        public Document GetLinkDocument() => null;
    }
}
