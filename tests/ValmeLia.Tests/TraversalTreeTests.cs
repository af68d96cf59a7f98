/*
 * Tests ITraversalTree, the walk over a connected tray run, and how commands react to an unusable
 * pick. DrawTree builds the shared fixture, with a union, a tee, a bend and three free ends, and
 * returns its elements by name. Visit runs Modify from a named element and maps each visited
 * element id back to that name. The checks cover node types and end flags, which elements each
 * scope visits, the order of an ordered walk, the debug mark on the root, and that a foreign pick
 * or Esc leaves the model unchanged.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Revit.Commands.Help;
using ValmeLia.UIApp.Revit.Commands.Modify.Convert;
using ValmeLia.UIApp.Revit.Commands.Modify.Split;
using ValmeLia.UIApp.Services;
using Xunit;

namespace ValmeLia.Tests
{
    public class TraversalTreeTests
    {
        /// <summary>
        /// A1 -union U- A2 - tee T - B1 - elbow E - B2, with the branch C off the tee (mm):
        /// A1 (0,0)-(400,0), A2 (400,0)-(850,0), T at (1000,0), B1 (1150,0)-(2850,0), B2 (3000,150)-(3000,1500),
        /// C (1000,150)-(1000,1500).
        /// </summary>
        internal static (AddInHost host, CableTrayType type, Dictionary<string, Element> run) DrawTree()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            var run = new Dictionary<string, Element>();
            // A1 and A2 are drawn as separate runs meeting at (400,0), so their union is added by
            // hand below; B's two legs get their elbow when DrawRun draws them.
            run["A1"] = host.DrawRun(type, definition, new XYZ(0, 0, 0), new XYZ(400, 0, 0))[0];
            run["A2"] = host.DrawRun(type, definition, new XYZ(400, 0, 0), new XYZ(850, 0, 0))[0];
            var b = host.DrawRun(type, definition, new XYZ(1150, 0, 0), new XYZ(3000, 0, 0), new XYZ(3000, 1500, 0));
            (run["B1"], run["B2"]) = (b[0], b[1]);
            run["C"] = host.DrawRun(type, definition, new XYZ(1000, 150, 0), new XYZ(1000, 1500, 0))[0];
            // The union joins connector 1 of A1 to connector 0 of A2 inside a named transaction,
            // and the assignment in the callback stores it as U.
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("Union")).Commit((doc, _) =>
                run["U"] = doc.Create.NewUnionFitting(((CableTray)run["A1"]).ConnectorManager.Lookup(1), ((CableTray)run["A2"]).ConnectorManager.Lookup(0)));
            // The user places the tee on the three free ends.
            host.UIDocument.AddPlacement(new XYZ(1000, 0, 0) / 304.8);
            // Revit's placement prompt ends with OperationCanceledException when placing stops, so
            // the test expects it once the queued point is used.
            Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() =>
                host.UIDocument.PromptForFamilyInstancePlacement(host.Resolve<ICableManagementSystemFactory>().GetSystemFitting(type, FittingType.Tee)));
            // The tee and the elbow are each the only instance of their system symbol; Single
            // throws otherwise.
            run["T"] = Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Tee)).Single();
            run["E"] = Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.HorizontalBend)).Single();
            Assert.True(Model.IsOneConnectedRun(host.Document));
            return (host, type, run);
        }

        private static List<string> Visit(AddInHost host, Dictionary<string, Element> run, string from, IModifyOptions options, TreeStart start = TreeStart.Undefined)
        {
            // Maps element id to fixture name; a visited element missing from the fixture makes
            // the lookup in the callback throw KeyNotFoundException.
            var names = run.ToDictionary(p => p.Value.Id.IntegerValue, p => p.Key);
            var visited = new List<string>();
            // The callback records names in visit order; start stays Undefined unless a caller
            // passes one.
            host.Resolve<ITraversalTree>().Modify(run[from], node => visited.Add(names[node.Element.Id.IntegerValue]), options, start);
            return visited;
        }

        [Fact]
        public void Nodes_are_typed_by_their_connectors_and_the_ends_are_marked()
        {
            var (host, type, run) = DrawTree();
            // One piece converted to the range's straight fitting.
            host.UIDocument.Selection.AddPick(run["C"]);
            host.Run<ConvertSingleCommand>();
            // After conversion, C's name points to the straight fitting instance, so the id map
            // built next names that fitting C.
            run["C"] = Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Straight)).Single();

            var names = run.ToDictionary(p => p.Value.Id.IntegerValue, p => p.Key);
            var nodes = new Dictionary<string, TreeNode>();
            // If an element were visited twice, its later node would overwrite the earlier entry.
            host.Resolve<ITraversalTree>().Modify(run["B1"], node => nodes[names[node.Element.Id.IntegerValue]] = node, ModifyOptionsFactory.CreateModifyRunUnorderedOption());

            Assert.Equal(TreeNodeType.UnconvertedStraight, nodes["A1"].Type);
            Assert.Equal(TreeNodeType.Union, nodes["U"].Type);
            Assert.Equal(TreeNodeType.UnconvertedStraight, nodes["A2"].Type);
            Assert.Equal(TreeNodeType.Junction, nodes["T"].Type);
            Assert.Equal(TreeNodeType.UnconvertedStraight, nodes["B1"].Type);
            Assert.Equal(TreeNodeType.ChangeDirection, nodes["E"].Type);
            Assert.Equal(TreeNodeType.UnconvertedStraight, nodes["B2"].Type);
            Assert.Equal(TreeNodeType.Straight, nodes["C"].Type);
            // A1, B2 and C are the elements at the three free ends.
            Assert.Equal(new[] { "A1", "B2", "C" }, nodes.Where(n => n.Value.IsEnd).Select(n => n.Key).OrderBy(n => n));
        }

        [Fact]
        public void The_scope_decides_which_elements_an_action_visits()
        {
            var (host, _, run) = DrawTree();

            Assert.Equal(new[] { "A1", "A2", "B1", "B2", "C", "E", "T", "U" }, Visit(host, run, "B1", ModifyOptionsFactory.CreateModifyRunUnorderedOption()).OrderBy(n => n));
            // A section ends at (and includes) the bends and junctions around it.
            Assert.Equal(new[] { "A1", "A2", "T", "U" }, Visit(host, run, "A2", ModifyOptionsFactory.CreateModifySectionUnorderedOption()).OrderBy(n => n));
            // From B1 the section reaches the tee on one side and the elbow on the other.
            Assert.Equal(new[] { "B1", "E", "T" }, Visit(host, run, "B1", ModifyOptionsFactory.CreateModifySectionUnorderedOption()).OrderBy(n => n));
            Assert.Equal(new[] { "B1" }, Visit(host, run, "B1", ModifyOptionsFactory.CreateModifySingleOption()));
            // No section starts at a junction or a bend.
            Assert.Empty(Visit(host, run, "T", ModifyOptionsFactory.CreateModifySectionUnorderedOption()));
            Assert.Empty(Visit(host, run, "E", ModifyOptionsFactory.CreateModifySectionUnorderedOption()));
        }

        [Fact]
        public void An_ordered_walk_starts_at_the_closest_end_and_takes_the_longer_branch_first()
        {
            var (host, _, run) = DrawTree();

            // From A2 the closest end is A1's start; after the tee, B1–E–B2 (1700 + 1350 mm) is
            // walked before C (1350 mm).
            Assert.Equal(new[] { "A1", "U", "A2", "T", "B1", "E", "B2", "C" },
                Visit(host, run, "A2", ModifyOptionsFactory.CreateModifyRunOrderedOption(), TreeStart.Closest));
            // In section scope the walk stops at the bend.
            Assert.Equal(new[] { "B2", "E" }, Visit(host, run, "B2", ModifyOptionsFactory.CreateModifySectionOrderedOption(), TreeStart.Closest));
        }

        [Fact]
        public void Debug_marks_the_end_tray_closest_to_the_pick_as_root()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var trays = host.DrawRun(host.CreateSystem(definition), definition, new XYZ(0, 0, 0), new XYZ(3000, 0, 0), new XYZ(3000, 1000, 0), new XYZ(3500, 1000, 0));

            host.UIDocument.Selection.AddPick(trays[1]);
            Assert.Equal(Result.Succeeded, host.Run<DebugCommand>());

            // Only the last tray, past the second bend, is marked Root; the others keep a null
            // Mark.
            Assert.Equal(new[] { null, null, "Root" }, trays.Select(t => t.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString()));
        }

        [Fact]
        public void A_pick_outside_the_add_ins_systems_fails_with_the_invalid_selection_message()
        {
            var (host, type, run) = DrawTree();
            // The only other tray type in the document; Single throws if there are none or
            // several.
            var foreignType = new FilteredElementCollector(host.Document).OfClass(typeof(CableTrayType)).Single(t => t.Id != type.Id);
            // The foreign tray lies at y = 5000, away from the fixture.
            var foreign = host.DrawRun((CableTrayType)foreignType, host.FirstType(), new XYZ(0, 5000, 0), new XYZ(3000, 5000, 0))[0];
            var before = Snapshot(host);

            host.UIDocument.Selection.AddPick(foreign, new XYZ(100, 5000, 0) / 304.8);
            Assert.Equal(Result.Failed, host.Run<SplitRunCommand>());
            host.UIDocument.Selection.AddPick(foreign);
            Assert.Equal(Result.Failed, host.Run<ConvertRunCommand>());

            // One dialog per failed command, each with the same invalid-selection text.
            Assert.Equal(2, TaskDialog.Shown.Count);
            Assert.All(TaskDialog.Shown, d => Assert.Equal("Picked element is not valid Braroren Cable Management System.", d.MainContent));
            Assert.Equal(before, Snapshot(host));
        }

        [Fact]
        public void Esc_at_the_pick_fails_without_a_message_or_a_change()
        {
            var (host, _, _) = DrawTree();
            var before = Snapshot(host);

            // AddEscape queues a cancelled pick for the next command.
            host.UIDocument.Selection.AddEscape();
            Assert.Equal(Result.Failed, host.Run<SplitRunCommand>());
            host.UIDocument.Selection.AddEscape();
            Assert.Equal(Result.Failed, host.Run<ConvertRunCommand>());

            // Unlike the foreign pick, Esc shows no dialog.
            Assert.Empty(TaskDialog.Shown);
            Assert.Equal(before, Snapshot(host));
        }

        /// <summary>
        /// Each element as its id plus, for curve-located ones, the two endpoints; a point-located
        /// element is compared by id only, so snapshots catch added, deleted or moved curve
        /// elements but not a moved fitting.
        /// </summary>
        private static List<string> Snapshot(AddInHost host) =>
            new FilteredElementCollector(host.Document).WhereElementIsNotElementType().ToElements()
                .Select(e => $"{e.Id}:{(e.Location as LocationCurve)?.Curve.GetEndPoint(0)}{(e.Location as LocationCurve)?.Curve.GetEndPoint(1)}").ToList();
    }
}
