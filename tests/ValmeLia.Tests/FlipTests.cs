/*
 * Tests the flip commands on a fresh host. FlipTCommand moves a tee's free branch to the other
 * side of the run and sets the tee's ChangeCoverSide parameter, while the single, section and run
 * commands toggle ChangeCoverSide on converted elements within their scope. TeeBetweenTrays and
 * ConvertedRun build the models, FittingAt locates elements by family name part and connector
 * position, and CoverSides reads the five run values in order so each test compares one array.
 * Points are compared as XYZ strings in millimetres rounded to three decimals.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;
using ValmeLia.UIApp.Revit.Commands.Modify.Convert;
using ValmeLia.UIApp.Revit.Commands.Modify.Flip;
using Xunit;

namespace ValmeLia.Tests
{
    public class FlipTests
    {
        /// <summary>
        /// The shared parameter is read by this GUID; in these tests 0 is the untouched side and 1
        /// the flipped one.
        /// </summary>
        private static readonly Guid ChangeCoverSide = new Guid("c23ddc42-0f19-517c-a966-9e5686935552");

        [Fact]
        public void Flip_T_turns_a_free_branch_to_the_other_side_and_keeps_the_tee_in_the_run()
        {
            var host = AddInHost.Start();
            var tee = TeeBetweenTrays(host, out var before, out var after);
            // The free branch connector starts 150 mm to the +Y side of the tee's origin.
            Assert.Equal(new XYZ(2150, 150, 3000).ToString(), Mm(Connector(tee, 2).Origin));

            host.UIDocument.Selection.AddPick(tee);
            Assert.Equal(Result.Succeeded, host.Run<FlipTCommand>());

            // After the flip it sits 150 mm to the -Y side, while run connector 1 stays on the
            // first tray's end at x 2000.
            Assert.Equal(new XYZ(2150, -150, 3000).ToString(), Mm(Connector(tee, 2).Origin));
            Assert.Equal(new XYZ(2000, 0, 3000).ToString(), Mm(Connector(tee, 1).Origin));
            Assert.Equal(1, tee.get_Parameter(ChangeCoverSide).AsInteger());
            Assert.True(Connector(tee, 1).IsConnectedTo(before.ConnectorManager.Lookup(1)));
            Assert.True(Connector(tee, 3).IsConnectedTo(after.ConnectorManager.Lookup(0)));
            // Both run connections survive and the branch stays free.
            Assert.False(Connector(tee, 2).IsConnected);
        }

        [Fact]
        public void Flip_T_refuses_another_element_and_a_tee_with_a_connected_branch()
        {
            var host = AddInHost.Start();
            var tee = TeeBetweenTrays(host, out var before, out _);
            // The branch tray starts on the tee's branch connector and is connected to it in its
            // own transaction.
            var branch = host.DrawRun((CableTrayType)host.Document.GetElement(before.GetTypeId()), host.FirstType(), new XYZ(2150, 150, 3000), new XYZ(2150, 1500, 3000)).Single();
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("Connect")).Commit((_, _) => branch.ConnectorManager.Lookup(0).ConnectTo(Connector(tee, 2)));

            // A tray is refused with a dialog, and the tee is refused too because its branch is
            // connected; afterwards branch position, cover side and connection are unchanged.
            host.UIDocument.Selection.AddPick(before);
            Assert.Equal(Result.Failed, host.Run<FlipTCommand>());
            Assert.Equal("Selected element is not a T Element.", Assert.Single(TaskDialog.Shown).MainContent);
            host.UIDocument.Selection.AddPick(tee);
            Assert.Equal(Result.Failed, host.Run<FlipTCommand>());

            Assert.Equal(new XYZ(2150, 150, 3000).ToString(), Mm(Connector(tee, 2).Origin));
            Assert.Equal(0, tee.get_Parameter(ChangeCoverSide).AsInteger());
            Assert.True(Connector(tee, 2).IsConnectedTo(branch.ConnectorManager.Lookup(0)));
        }

        [Fact]
        public void Flip_element_toggles_only_the_picked_element()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);

            host.UIDocument.Selection.AddPick(run.S2);
            Assert.Equal(Result.Succeeded, host.Run<FlipSingleCommand>());

            // Only S2's cover side becomes 1.
            Assert.Equal(new[] { 0, 0, 1, 0, 0 }, CoverSides(run));
        }

        [Fact]
        public void Flip_run_flips_the_cover_side_along_the_run_and_undoes_it_where_an_element_is_turned()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);
            var factory = host.Resolve<ICableManagementSystemFactory>();
            host.UIDocument.AddPlacement(new XYZ(0, 0, 3000) / 304.8);
            host.UIDocument.AddPlacement(new XYZ(3000, 1500, 3000) / 304.8);
            // Both queued points are consumed, one end cap at S1's start and one at S3's end.
            factory.PlaceFitting(factory.GetSystemFitting(run.Type, FittingType.End), run.Definition, host.UIDocument);
            var startCap = FittingAt(host, "end-cap", new XYZ(0, 0, 3000));
            var cap = FittingAt(host, "end-cap", new XYZ(3000, 1500, 3000));
            // S2 and the end cap are turned upside down about the run axis: their cover already
            // faces the other way, so flipping them with the run would put it back on the old side.
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("Turn")).Commit((doc, _) =>
            {
                // S2 turns half a turn about the line through its two connectors; the cap turns
                // about a line along X through its connector, the run's direction at that end.
                ElementTransformUtils.RotateElement(doc, run.S2.Id, Line.CreateBound(Connector(run.S2, 1).Origin, Connector(run.S2, 2).Origin), Math.PI);
                ElementTransformUtils.RotateElement(doc, cap.Id, Line.CreateBound(Connector(cap, 1).Origin, Connector(cap, 1).Origin + XYZ.BasisX), Math.PI);
            });

            host.UIDocument.Selection.AddPick(run.E1);
            Assert.Equal(Result.Succeeded, host.Run<FlipRunCommand>());

            // Every element toggles from 0 to 1 except the turned S2, and the turned end cap
            // likewise stays at 0 while the start cap flips.
            Assert.Equal(new[] { 1, 1, 0, 1, 1 }, CoverSides(run));
            Assert.Equal(1, startCap.get_Parameter(ChangeCoverSide).AsInteger());
            Assert.Equal(0, cap.get_Parameter(ChangeCoverSide).AsInteger());
        }

        [Fact]
        public void Flip_section_stops_at_the_first_change_of_direction()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);

            host.UIDocument.Selection.AddPick(run.S2);
            Assert.Equal(Result.Succeeded, host.Run<FlipSectionCommand>());

            // Picking S2 flips S2 and both bends around it, but not S1 or S3.
            Assert.Equal(new[] { 0, 1, 1, 1, 0 }, CoverSides(run));
        }

        [Fact]
        public void Flip_refuses_foreign_elements_and_trays_and_does_nothing_on_escape()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);
            var foreignType = new FilteredElementCollector(host.Document).OfClass(typeof(CableTrayType)).First(t => t.Id != run.Type.Id);
            var foreign = host.DrawRun((CableTrayType)foreignType, run.Definition, new XYZ(0, 5000, 3000), new XYZ(1000, 5000, 3000)).Single();
            var systemTray = host.DrawRun(run.Type, run.Definition, new XYZ(0, 8000, 3000), new XYZ(1000, 8000, 3000)).Single();

            // A tray of another cable tray type is refused with a dialog.
            host.UIDocument.Selection.AddPick(foreign);
            Assert.Equal(Result.Failed, host.Run<FlipRunCommand>());
            Assert.Equal("Picked element is not valid Braroren Cable Management System.", Assert.Single(TaskDialog.Shown).MainContent);

            // An unconverted tray of the system type is refused by both run and single flip, as is
            // an escape with no pick.
            host.UIDocument.Selection.AddPick(systemTray);
            Assert.Equal(Result.Failed, host.Run<FlipRunCommand>());
            host.UIDocument.Selection.AddPick(systemTray);
            Assert.Equal(Result.Failed, host.Run<FlipSingleCommand>());
            host.UIDocument.Selection.AddEscape();
            Assert.Equal(Result.Failed, host.Run<FlipRunCommand>());

            // Shown still holds only the first dialog, since ConvertedRun cleared it and these
            // later refusals add none; no cover side has changed.
            Assert.Single(TaskDialog.Shown);
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, CoverSides(run));
        }

        // Two trays of a new system with a tee placed between their ends; its branch is free.
        private static FamilyInstance TeeBetweenTrays(AddInHost host, out CableTray before, out CableTray after)
        {
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            // before ends at x 2000 and after starts at 2300, leaving a 300 mm gap for the tee.
            before = host.DrawRun(type, definition, new XYZ(0, 0, 3000), new XYZ(2000, 0, 3000)).Single();
            after = host.DrawRun(type, definition, new XYZ(2300, 0, 3000), new XYZ(4000, 0, 3000)).Single();
            var factory = host.Resolve<ICableManagementSystemFactory>();
            // The tee's run connectors sit 150 mm either side of its origin, on the two tray ends.
            host.UIDocument.AddPlacement(new XYZ(2150, 0, 3000) / 304.8);
            factory.PlaceFitting(factory.GetSystemFitting(type, FittingType.Tee), definition, host.UIDocument);
            // The tee is found by its branch connector at (2150,150,3000).
            return FittingAt(host, "tee", new XYZ(2150, 150, 3000));
        }

        private class Run
        {
            public CableTrayType Type;
            public TypeDefinition Definition;
            /// <summary>
            /// Filled by ConvertedRun in run order: S1, E1, S2, E2, S3.
            /// </summary>
            public FamilyInstance S1, E1, S2, E2, S3;
        }

        // An L-shaped run, converted: straights S1, S2, S3 joined by horizontal bends E1, E2.
        private static Run ConvertedRun(AddInHost host)
        {
            var run = new Run { Definition = host.FirstType() };
            run.Type = host.CreateSystem(run.Definition);
            var trays = host.DrawRun(run.Type, run.Definition, new XYZ(0, 0, 3000), new XYZ(1500, 0, 3000), new XYZ(1500, 1500, 3000), new XYZ(3000, 1500, 3000));
            host.UIDocument.Selection.AddPick(trays[0]);
            Assert.Equal(Result.Succeeded, host.Run<ConvertRunCommand>());
            // Corners at 1500 leave 150 mm for each bend, so S1 ends and E1 begins at x 1350, and
            // S2 starts at y 150.
            run.S1 = FittingAt(host, "straight", new XYZ(0, 0, 3000));
            run.E1 = FittingAt(host, "corner", new XYZ(1350, 0, 3000));
            run.S2 = FittingAt(host, "straight", new XYZ(1500, 150, 3000));
            run.E2 = FittingAt(host, "corner", new XYZ(1650, 1500, 3000));
            // S3 is found by its far end at x 3000, E2 by its connector at x 1650.
            run.S3 = FittingAt(host, "straight", new XYZ(3000, 1500, 3000));
            // Clears the conversion's dialogs so later checks count only those from flip commands.
            TaskDialog.Shown.Clear();
            return run;
        }

        private static int[] CoverSides(Run run) =>
            new[] { run.S1, run.E1, run.S2, run.E2, run.S3 }.Select(e => e.get_Parameter(ChangeCoverSide).AsInteger()).ToArray();

        // The family instance of the given family part with a connector at the point (mm).
        private static FamilyInstance FittingAt(AddInHost host, string part, XYZ pointMm) =>
            new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Single(i => i.GetFamilyName().Contains(part) && i.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Any(c => c.Origin.DistanceTo(pointMm / 304.8) < 1e-6));

        private static Connector Connector(FamilyInstance instance, int id) => instance.MEPModel.ConnectorManager.Lookup(id);

        /// <summary>
        /// Rounding to three decimals keeps floating-point noise out of the string comparison with
        /// expected points.
        /// </summary>
        private static string Mm(XYZ point) => new XYZ(Math.Round(point.X * 304.8, 3), Math.Round(point.Y * 304.8, 3), Math.Round(point.Z * 304.8, 3)).ToString();
    }
}
