/*
 * Tests how IEnumerateService writes the RunId and PositionId shared parameters, read in EN, onto
 * the elements of converted runs. ConvertedRun and ConvertedTeeRun build and convert a run, and
 * each test then adds a pick and calls Enumerate with run id, start number, step, prefix and
 * suffix. Positions are counted along the run from the end nearest the pick, and on a tee the main
 * branch is numbered before the side branch.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Revit.Commands.Modify.Convert;
using Xunit;

namespace ValmeLia.Tests
{
    public class EnumerateTests
    {
        // A converted run of three straights and two elbows; returns its elements from the start.
        private static List<Element> ConvertedRun(AddInHost host)
        {
            var definition = host.FirstType();
            var trays = host.DrawRun(host.CreateSystem(definition), definition,
                new XYZ(0, 0, 0), new XYZ(1500, 0, 0), new XYZ(1500, 1500, 0), new XYZ(3000, 1500, 0));
            host.UIDocument.Selection.AddPick(trays[0]);
            Assert.Equal(Result.Succeeded, host.Run<ConvertRunCommand>());
            // The run only moves in +X and +Y, so sorting by X + Y puts the five elements in run
            // order: straight, elbow, straight, elbow, straight.
            return new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance))
                .OrderBy(e => ((LocationPoint)e.Location).Point.X + ((LocationPoint)e.Location).Point.Y).ToList();
        }

        // A tee at the origin with a straight leg to the west, a leg to the east that turns south
        // through an elbow, and a branch to the north, all converted to straights.
        internal static void ConvertedTeeRun(AddInHost host, TypeDefinition definition, CableTrayType type)
        {
            var factory = host.Resolve<ICableManagementSystemFactory>();
            // The queued point at the origin is where PlaceFitting puts the tee, which the
            // collector then finds as the only family instance.
            host.UIDocument.AddPlacement(XYZ.Zero);
            factory.PlaceFitting(factory.GetSystemFitting(type, FittingType.Tee), definition, host.UIDocument);
            var tee = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single().MEPModel.ConnectorManager;
            TransactionManager.Modify(host.Document).Commit((doc, _) =>
            {
                var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).First().Id;
                // Draws a tray from a tee connector, given in feet, to an end given in
                // millimetres, sets the definition's width and height in feet and connects the
                // tray's connector 0 to the tee.
                CableTray Tray(XYZ start, XYZ endMm, Connector to)
                {
                    var tray = CableTray.Create(doc, type.Id, start, endMm / 304.8, level);
                    tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(definition.Width / 304.8);
                    tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(definition.Height / 304.8);
                    tray.ConnectorManager.Lookup(0).ConnectTo(to);
                    return tray;
                }
                // Tee connector 1 gets the west leg, 2 the north branch and 3 the east leg.
                Tray(tee.Lookup(1).Origin, new XYZ(-1500, 0, 0), tee.Lookup(1));
                Tray(tee.Lookup(2).Origin, new XYZ(0, 1500, 0), tee.Lookup(2));
                var east = Tray(tee.Lookup(3).Origin, new XYZ(1500, 0, 0), tee.Lookup(3));
                // The south tray starts where the east one ends and is joined to it by an elbow
                // rather than a direct connection.
                var south = CableTray.Create(doc, type.Id, new XYZ(1500, 0, 0) / 304.8, new XYZ(1500, -1500, 0) / 304.8, level);
                south.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(definition.Width / 304.8);
                south.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(definition.Height / 304.8);
                doc.Create.NewElbowFitting(east.ConnectorManager.Lookup(1), south.ConnectorManager.Lookup(0));
            });
            // The pick is the west tray, found as the owner of the connector attached to tee
            // connector 1.
            host.UIDocument.Selection.AddPick(host.Document.GetElement(tee.Lookup(1).AllRefs.Cast<Connector>().Single().Owner.Id));
            Assert.Equal(Result.Succeeded, host.Run<ConvertRunCommand>());
        }

        private static string Value(AddInHost host, Element element, HGSharedParameterETIMClass parameter) =>
            host.Resolve<ISharedParametersFactory<HGSharedParameterETIMClass>>().GetParameter(parameter, element, "EN").AsString();

        [Fact]
        public void Enumerate_writes_run_id_and_positions_along_the_run_from_the_end_closest_to_the_pick()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);
            Assert.Equal(5, run.Count);

            // run[3] is the second elbow, nearer the far end, so numbering starts at run[4].
            host.UIDocument.Selection.AddPick(run[3]);
            host.Resolve<IEnumerateService>().Enumerate(host.UIDocument, "R1", 10, 5, "P-", "-A");

            // Start 10, step 5, prefix "P-", suffix "-A": run[4] gets P-10-A and each element
            // toward the start adds 5, ending at P-30-A on run[0].
            Assert.Equal(new[] { "P-30-A", "P-25-A", "P-20-A", "P-15-A", "P-10-A" }, run.Select(e => Value(host, e, HGSharedParameterETIMClass.PositionId)));
            Assert.All(run, e => Assert.Equal("R1", Value(host, e, HGSharedParameterETIMClass.RunId)));
        }

        [Fact]
        public void A_blank_run_id_keeps_the_run_ids_and_no_pick_changes_nothing()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);
            var service = host.Resolve<IEnumerateService>();
            host.UIDocument.Selection.AddPick(run[0]);
            service.Enumerate(host.UIDocument, "R1", 1, 1, "", "");

            host.UIDocument.Selection.AddPick(run[0]);
            // A whitespace run id leaves the R1 ids alone, while start 7 with step 0 gives every
            // element position 7 with no prefix or suffix.
            service.Enumerate(host.UIDocument, " ", 7, 0, "", "");
            // The escape means no pick, so the R2 call writes nothing.
            host.UIDocument.Selection.AddEscape();
            service.Enumerate(host.UIDocument, "R2", 1, 1, "X", "");

            Assert.All(run, e => Assert.Equal("R1", Value(host, e, HGSharedParameterETIMClass.RunId)));
            Assert.All(run, e => Assert.Equal("7", Value(host, e, HGSharedParameterETIMClass.PositionId)));
        }

        [Fact]
        public void On_a_branched_run_the_main_branch_is_numbered_before_the_side_branch()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            ConvertedTeeRun(host, definition, host.CreateSystem(definition));
            var elements = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            // Finds the element with a connector at the given millimetre point on the Z = 0 plane.
            FamilyInstance At(double xMm, double yMm) => elements.Single(e => e.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                .Any(c => c.Origin.IsAlmostEqualTo(new XYZ(xMm, yMm, 0) / 304.8)));
            var north = At(0, 1500);
            var tee = elements.Single(e => e.MEPModel.ConnectorManager.Connectors.Size == 3);
            var elbow = elements.Single(e => ((LocationPoint)e.Location).Point.IsAlmostEqualTo(new XYZ(1500, 0, 0) / 304.8));
            var (south, west) = (At(1500, -1500), At(-1500, 0));
            // The east straight is whatever is left after the five located elements.
            var east = elements.Except(new[] { north, tee, elbow, south, west }).Single();

            host.UIDocument.Selection.AddPick(north);
            // Blank run id, start 1, step 1 and empty affixes: only positions are written.
            host.Resolve<IEnumerateService>().Enumerate(host.UIDocument, "", 1, 1, "", "");

            // From the picked branch's end through the tee, then the longer east leg, the west leg last.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" },
                new[] { north, tee, east, elbow, south, west }.Select(e => Value(host, e, HGSharedParameterETIMClass.PositionId)));
        }
    }
}
