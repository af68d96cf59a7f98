/*
 * Runs the split, unsplit and split-element commands on drawn runs and checks the resulting trays
 * and unions through Model. Most tests draw an L run with DrawL, queue a pick on the selection,
 * run a command through the host and compare tray endpoints, union counts and whether everything
 * is still one joined run. In the cases shown, pieces of 2000 mm are laid off from the end nearest
 * the pick, and a remainder is kept or shared so every piece stays within AppConfig's limits.
 * Model is a read-back helper also used by the overwrite and traversal tests; it converts Revit's
 * feet to millimetres with 304.8.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Services;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Revit.Commands.Modify.Split;
using ValmeLia.UIApp.Revit.Commands.Modify.Unsplit;
using Xunit;

namespace ValmeLia.Tests
{
    public class SplitTests
    {
        // A run of 4350 mm and 2850 mm trays (the elbow at (4500,0) takes 150 mm off each).
        private static (AddInHost host, CableTrayType type, List<CableTray> trays) DrawL()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            var trays = host.DrawRun(type, definition, new XYZ(0, 0, 0), new XYZ(4500, 0, 0), new XYZ(4500, 3000, 0));
            return (host, type, trays);
        }

        [Fact]
        public void Split_run_cuts_every_tray_into_standard_lengths_joined_by_unions()
        {
            var (host, type, trays) = DrawL();
            // The pick point, 100 mm from the origin converted to feet, lies near the run's start,
            // where cutting begins.
            host.UIDocument.Selection.AddPick(trays[0], new XYZ(100, 0, 0) / 304.8);

            Assert.Equal(Result.Succeeded, host.Run<SplitRunCommand>());

            var doc = host.Document;
            // 4350 mm gives 2000, 2000 and a 350 mm remainder; 2850 mm gives 2000 and 850.
            // Model.Trays sorts ordinally, which is why the strings are in text order.
            Assert.Equal(new[] { "0,0-2000,0", "2000,0-4000,0", "4000,0-4350,0", "4500,150-4500,2150", "4500,2150-4500,3000" }, Model.Trays(doc));
            Assert.True(Model.Trays(doc, t => Math.Round(t.Length * 304.8, 6)).All(l => l >= AppConfig.MinStraightLength && l <= AppConfig.MaxStraightLength));
            var unions = Model.Fittings(doc, Model.Symbol(host, type, FittingType.Union));
            // Three unions: two inside the first leg and one inside the second, each lying between
            // two trays.
            Assert.Equal(3, unions.Count);
            Assert.All(unions, u => Assert.Equal(2, Model.Neighbours(u).Count(n => n is CableTray)));
            Assert.True(Model.IsOneConnectedRun(doc));
        }

        [Fact]
        public void Split_run_leaves_the_pieces_unjoined_when_the_tray_type_has_no_union()
        {
            var (host, type, trays) = DrawL();
            // RBS_CABLETRAY_CROSS_TYPE on the type is set to InvalidElementId in a named
            // transaction; the test then expects the same cuts but no union instance.
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("No union")).Commit((_, _) =>
                type.get_Parameter(BuiltInParameter.RBS_CABLETRAY_CROSS_TYPE).Set(ElementId.InvalidElementId));
            host.UIDocument.Selection.AddPick(trays[0], new XYZ(100, 0, 0) / 304.8);

            Assert.Equal(Result.Succeeded, host.Run<SplitRunCommand>());

            Assert.Equal(new[] { "0,0-2000,0", "2000,0-4000,0", "4000,0-4350,0", "4500,150-4500,2150", "4500,2150-4500,3000" }, Model.Trays(host.Document));
            Assert.Empty(Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Union)));
        }

        [Fact]
        public void Split_section_cuts_only_the_picked_section_starting_from_the_picked_end()
        {
            var (host, type, trays) = DrawL();
            // The pick at y = 2900 is near the second leg's free end, so only that leg is cut,
            // measured from y = 3000.
            host.UIDocument.Selection.AddPick(trays[1], new XYZ(4500, 2900, 0) / 304.8);

            Assert.Equal(Result.Succeeded, host.Run<SplitSectionCommand>());

            // Measured from the picked end (y = 3000): one full length, the rest left over at the elbow.
            Assert.Equal(new[] { "0,0-4350,0", "4500,1000-4500,150", "4500,3000-4500,1000" }, Model.Trays(host.Document));
            // The 2850 mm leg gives one 2000 mm piece from y = 3000 down to 1000 and 850 mm down
            // to the elbow, so there is a single union; those pieces' endpoints run from the
            // picked end toward the elbow.
            Assert.Single(Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Union)));
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }

        [Fact]
        public void Split_keeps_short_tails_above_the_minimum_leaves_a_standard_tray_whole_and_merges_old_cuts_first()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            // 4050 mm: a 50 mm tail would be too short, so the last 2050 mm are halved; 2000 mm stays whole.
            var trays = host.DrawRun(type, definition, new XYZ(0, 0, 0), new XYZ(4200, 0, 0), new XYZ(4200, 2150, 0));
            host.UIDocument.Selection.AddPick(trays[0], new XYZ(100, 0, 0) / 304.8);
            host.Run<SplitRunCommand>();
            // 4050 = 2000 + 2050, and the 2050 is shared as 1000 and 1050 instead of 2000 plus a
            // 50 mm tail. The second leg is 2150 − 150 = 2000 mm, already standard, so it is not
            // cut and there are two unions.
            var expected = new[] { "0,0-2000,0", "2000,0-3000,0", "3000,0-4050,0", "4200,150-4200,2150" };
            Assert.Equal(expected, Model.Trays(host.Document));

            // Splitting the split run again gives the same pieces, not unions on unions.
            var piece = Model.TrayAt(host.Document, new XYZ(2500, 0, 0));
            // The second pick is on the 2000–3000 piece, inside the already split run.
            host.UIDocument.Selection.AddPick(piece, new XYZ(2500, 0, 0) / 304.8);
            host.Run<SplitRunCommand>();
            Assert.Equal(expected, Model.Trays(host.Document));
            // Still two unions: the old cuts are merged away before cutting again, not kept
            // alongside new ones.
            Assert.Equal(2, Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Union)).Count);
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }

        [Fact]
        public void Split_section_picked_on_a_bend_leaves_the_run_as_it_is()
        {
            // The pick lies on the elbow itself, not on a tray.
            var (host, type, _) = DrawL();
            var before = Model.Trays(host.Document);
            host.UIDocument.Selection.AddPick(Model.Fittings(host.Document, null).Single(), new XYZ(4500, 0, 0) / 304.8);

            // The command still reports Succeeded, though nothing is cut.
            Assert.Equal(Result.Succeeded, host.Run<SplitSectionCommand>());

            Assert.Equal(before, Model.Trays(host.Document));
            Assert.Empty(Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Union)));
        }

        [Fact]
        public void Split_run_through_a_tee_merges_old_cuts_and_cuts_every_branch()
        {
            // The fixture's A1 and A2, joined by a union, and the tee branch C belong to the same
            // run as B1, E and B2.
            var (host, type, run) = TraversalTreeTests.DrawTree();
            // Lengthen C to 3850 mm so that its branch needs cuts too.
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("Stretch")).Commit((doc, _) =>
                ((LocationCurve)run["C"].Location).Curve = Line.CreateBound(new XYZ(1000, 150, 0) / 304.8, new XYZ(1000, 4000, 0) / 304.8));
            host.UIDocument.Selection.AddPick(run["B1"], new XYZ(2000, 0, 0) / 304.8);

            Assert.Equal(Result.Succeeded, host.Run<SplitRunCommand>());

            // A1 and A2 come back as one 850 mm tray, so the fixture's union is gone. C (3850 mm)
            // becomes 2000 and 1850 from the tee. B1 at 1700 and B2 at 1350 are under 2000 and
            // stay whole, leaving one union, on C.
            Assert.Equal(new[] { "0,0-850,0", "1000,150-1000,2150", "1000,2150-1000,4000", "1150,0-2850,0", "3000,150-3000,1500" }, Model.Trays(host.Document));
            Assert.Single(Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Union)));
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }

        [Fact]
        public void Split_element_posts_Revits_own_split_tool()
        {
            var (host, _, _) = DrawL();

            Assert.Equal(Result.Succeeded, host.Run<SplitElementCommand>());

            // The host records exactly one posted command, Revit's own SplitElement, and the two
            // drawn trays are left as they were.
            Assert.Equal(RevitCommandId.LookupPostableCommandId(PostableCommand.SplitElement).Id, Assert.Single(host.UIApplication.PostedCommands).Id);
            Assert.Equal(2, Model.Trays(host.Document).Count);
        }

        [Fact]
        public void Unsplit_run_merges_the_pieces_back_into_one_tray_per_section()
        {
            var (host, type, trays) = DrawL();
            host.UIDocument.Selection.AddPick(trays[0], new XYZ(100, 0, 0) / 304.8);
            host.Run<SplitRunCommand>();
            // A pick without a point, on the 2000–4000 piece, chooses the run to merge.
            host.UIDocument.Selection.AddPick(Model.TrayAt(host.Document, new XYZ(3000, 0, 0)));

            Assert.Equal(Result.Succeeded, host.Run<UnsplitRunCommand>());

            var doc = host.Document;
            // Back to the two trays DrawL drew, with the elbow joined to both.
            Assert.Equal(new[] { "0,0-4350,0", "4500,150-4500,3000" }, Model.Trays(doc));
            Assert.Empty(Model.Fittings(doc, Model.Symbol(host, type, FittingType.Union)));
            var elbow = Assert.Single(Model.Fittings(doc, null));
            Assert.Equal(2, Model.Neighbours(elbow).Count);
            Assert.True(Model.IsOneConnectedRun(doc));
        }

        [Fact]
        public void Unsplit_section_merges_only_the_picked_section()
        {
            var (host, type, trays) = DrawL();
            host.UIDocument.Selection.AddPick(trays[0], new XYZ(100, 0, 0) / 304.8);
            host.Run<SplitRunCommand>();
            // The pick on the second leg's 2000 mm piece limits the merge to that leg.
            host.UIDocument.Selection.AddPick(Model.TrayAt(host.Document, new XYZ(4500, 2500, 0)));

            Assert.Equal(Result.Succeeded, host.Run<UnsplitSectionCommand>());

            // The second leg's merged tray now runs from 3000 back to 150, while the first leg
            // keeps its three pieces and two unions.
            Assert.Equal(new[] { "0,0-2000,0", "2000,0-4000,0", "4000,0-4350,0", "4500,3000-4500,150" }, Model.Trays(host.Document));
            Assert.Equal(2, Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Union)).Count);
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }

        [Theory]
        [InlineData(1000)]
        [InlineData(4300)]
        public void Unsplit_turns_a_merged_vertical_section_as_its_pieces_from_either_end(double pickHeight)
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            // A riser of 4370 mm off a leg that runs west, so that its X axis lies along -Y.
            var trays = host.DrawRun(host.CreateSystem(definition), definition, new XYZ(0, 0, 0), new XYZ(-1650, 0, 0), new XYZ(-1650, 0, 4500));
            // The riser's first connector's BasisY, taken before splitting, is the orientation the
            // merged tray must keep.
            var facing = Model.Connectors(trays[1]).First().CoordinateSystem.BasisY;
            host.UIDocument.Selection.AddPick(trays[0], XYZ.Zero);
            host.Run<SplitRunCommand>();
            // A pickHeight of 1000 picks a piece near the bottom and 4300 one near the top, so the
            // merge is tried from either end of the riser.
            host.UIDocument.Selection.AddPick(Model.TrayAt(host.Document, new XYZ(-1650, 0, pickHeight)));

            Assert.Equal(Result.Succeeded, host.Run<UnsplitRunCommand>());

            var riser = Model.TrayAt(host.Document, new XYZ(-1650, 0, 3000));
            // The riser is whole again at 4370 mm, found at height 3000, which lies inside it.
            Assert.Equal(4370, Math.Round(((LocationCurve)riser.Location).Curve.Length * 304.8, 6));
            Assert.True(Model.Connectors(riser).First().CoordinateSystem.BasisY.IsAlmostEqualTo(facing));
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }
    }

    /// <summary>Reads the model back for the assertions (lengths in millimetres).</summary>
    internal static class Model
    {
        /// <summary>Each tray as "x0,y0-x1,y1", in order.</summary>
        public static List<string> Trays(Document doc) =>
            Trays(doc, t => $"{P(t.GetEndPoint(0))}-{P(t.GetEndPoint(1))}").OrderBy(s => s, StringComparer.Ordinal).ToList();

        /// <summary>
        /// Projects each tray's location curve through select, in collector order; curves are in
        /// feet, so callers convert.
        /// </summary>
        public static List<T> Trays<T>(Document doc, Func<Curve, T> select) =>
            new FilteredElementCollector(doc).OfClass(typeof(CableTray)).Cast<CableTray>()
                .Select(t => select(((LocationCurve)t.Location).Curve)).ToList();

        /// <summary>
        /// Finds the one tray whose curve passes within 1e-6 ft of a point given in millimetres;
        /// Single throws when none or several match, so a point where two pieces meet, such as a
        /// cut at 2000 mm, cannot be used.
        /// </summary>
        public static CableTray TrayAt(Document doc, XYZ pointMm) =>
            new FilteredElementCollector(doc).OfClass(typeof(CableTray)).Cast<CableTray>()
                .Single(t => ((LocationCurve)t.Location).Curve.Distance(pointMm / 304.8) < 1e-6);

        /// <summary>
        /// The Id of the family symbol the factory gives for that system and fitting kind, used to
        /// filter fitting instances.
        /// </summary>
        public static ElementId Symbol(AddInHost host, CableTrayType type, FittingType fitting) =>
            host.Resolve<ICableManagementSystemFactory>().GetSystemFitting(type, fitting).Id;

        /// <summary>Fitting instances of one type, or of any type when symbolId is null.</summary>
        public static List<FamilyInstance> Fittings(Document doc, ElementId symbolId) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => symbolId == null || f.GetTypeId() == symbolId).ToList();

        /// <summary>
        /// Every element joined to any connector of element; a connector with no joins adds
        /// nothing, and a neighbour appears once per join.
        /// </summary>
        public static List<Element> Neighbours(Element element) =>
            Connectors(element).SelectMany(c => c.AllRefs.Cast<Connector>()).Select(c => c.Owner).ToList();

        /// <summary>
        /// Fittings reach their connectors through MEPModel; anything else is cast to MEPCurve,
        /// which throws InvalidCastException for an element that is neither.
        /// </summary>
        public static IEnumerable<Connector> Connectors(Element element) =>
            (element is FamilyInstance f ? f.MEPModel.ConnectorManager : ((MEPCurve)element).ConnectorManager).Connectors.Cast<Connector>();

        /// <summary>All trays and fittings form one chain joined at coincident connectors.</summary>
        public static bool IsOneConnectedRun(Document doc)
        {
            // Every tray and family instance in the document is gathered; all[0] needs at least
            // one, else the indexer throws.
            var all = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements()
                .Where(e => e is CableTray || e is FamilyInstance).ToList();
            var seen = new HashSet<int> { all[0].Id.IntegerValue };
            var stack = new Stack<Element>(new[] { all[0] });
            // Depth-first walk over the joins from the first gathered element, marking each id
            // once it is reached.
            while (stack.Count > 0)
            {
                foreach (var c in Connectors(stack.Pop()))
                    foreach (Connector r in c.AllRefs)
                    {
                        // A join whose two connector origins differ fails the check at once.
                        if (!r.Origin.IsAlmostEqualTo(c.Origin))
                            return false;
                        if (seen.Add(r.Owner.Id.IntegerValue))
                            stack.Push(r.Owner);
                    }
            }
            // True only when the walk reached every gathered element; a stray unjoined tray leaves
            // seen one short.
            return seen.Count == all.Count;
        }

        /// <summary>
        /// X and Y in whole millimetres, with Math.Round's default rounding of halves to even; Z is
        /// dropped, so a vertical tray reads as the same point at both ends.
        /// </summary>
        private static string P(XYZ point) => $"{Math.Round(point.X * 304.8)},{Math.Round(point.Y * 304.8)}";
    }
}
