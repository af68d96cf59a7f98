/*
 * Exercises the convert, split and revert commands on cable tray runs in a freshly started host.
 * Each test draws trays through corner points with Draw, adds a pick to the host selection, runs a
 * command and then compares trays, straight fittings and connectivity as millimetre strings built
 * by Straights, Mm and Model.Trays. WithSetting pins the ConvertElementsExceedingMinMax preference
 * around the test body and puts the saved value back in a finally block. Lengths and coordinates
 * are Revit internal feet, so 304.8 turns them into millimetres.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Revit.Commands.Modify.Convert;
using ValmeLia.UIApp.Revit.Commands.Modify.Revert;
using ValmeLia.UIApp.Revit.Commands.Modify.Split;
using Xunit;

namespace ValmeLia.Tests
{
    public class ConvertTests
    {
        // Three 1500 mm trays round two elbows: (0,0)-(1500,0), (1650,150)-(1650,1650), (1500,1800)-(0,1800).
        private static readonly XYZ[] U = { new XYZ(0, 0, 0), new XYZ(1650, 0, 0), new XYZ(1650, 1800, 0), new XYZ(0, 1800, 0) };

        /// <summary>
        /// Starts a new host, builds a system type from the first type definition and draws one
        /// tray per leg between the given corners, returning all three so tests can pick trays and
        /// look up the type's fittings.
        /// </summary>
        private static (AddInHost host, CableTrayType type, List<CableTray> trays) Draw(params XYZ[] points)
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            return (host, type, host.DrawRun(type, definition, points));
        }

        /// <summary>Runs the test with ConvertElementsExceedingMinMax set as given, then restores it.</summary>
        private static void WithSetting(bool convertExceeding, Action<IUserService> test)
        {
            var users = new UserService();
            // The current value is read first so the finally block can restore it; preferences
            // outlive the UserService instance, so without the restore a test would leave its
            // setting behind.
            var saved = users.GetPreference<bool>(UserSetting.ConvertElementsExceedingMinMax);
            users.SetPreference(UserSetting.ConvertElementsExceedingMinMax, convertExceeding);
            try
            {
                test(users);
            }
            finally
            {
                users.SetPreference(UserSetting.ConvertElementsExceedingMinMax, saved);
            }
        }

        /// <summary>Each straight as "x,y:length" (mm), in order.</summary>
        private static List<string> Straights(AddInHost host, CableTrayType type)
        {
            var parameters = host.Resolve<ISharedParametersFactory<HGSharedParameterETIMClass>>();
            // Straights are found through the type's straight symbol, and each is printed as its
            // location x,y in whole millimetres plus its Length parameter in feet times 304.8;
            // ordinal sorting makes the order independent of element ids, e.g. "1500,1800:1500"
            // before "1650,150:1500".
            return Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Straight))
                .Select(f => $"{Mm(((LocationPoint)f.Location).Point)}:{Math.Round(parameters.GetParameter(HGSharedParameterETIMClass.Length, f).AsDouble() * 304.8)}")
                .OrderBy(s => s, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Rounds to whole millimetres and drops Z, so a straight at (1650,150,z) prints as
        /// "1650,150".
        /// </summary>
        private static string Mm(XYZ p) => $"{Math.Round(p.X * 304.8)},{Math.Round(p.Y * 304.8)}";

        [Fact]
        public void Convert_run_replaces_every_tray_by_a_straight_of_its_length()
        {
            WithSetting(false, _ =>
            {
                var (host, type, trays) = Draw(U);
                // Picking only the middle tray is enough for the run command to convert all three.
                host.UIDocument.Selection.AddPick(trays[1]);

                Assert.Equal(Result.Succeeded, host.Run<ConvertRunCommand>());

                Assert.Empty(Model.Trays(host.Document));
                // Each straight sits at its tray's drawn start, so the last tray, drawn from x
                // 1500 back to 0, gives "1500,1800".
                Assert.Equal(new[] { "0,0:1500", "1500,1800:1500", "1650,150:1500" }, Straights(host, type).OrderBy(s => s).ToArray());
                // Five fittings: the three straights plus the two elbows.
                Assert.Equal(5, Model.Fittings(host.Document, null).Count);
                Assert.True(Model.IsOneConnectedRun(host.Document));
                // No dialog is expected when no tray falls outside the standard lengths.
                Assert.Empty(TaskDialog.Shown);
            });
        }

        [Fact]
        public void Convert_section_takes_the_trays_between_bends_and_convert_element_only_the_picked_tray()
        {
            WithSetting(false, _ =>
            {
                // Two 3000 mm sections, each split into 2000 + 1000 joined by a union.
                var (host, type, trays) = Draw(new XYZ(0, 0, 0), new XYZ(3150, 0, 0), new XYZ(3150, 3150, 0));
                host.UIDocument.Selection.AddPick(trays[0], XYZ.Zero);
                host.Run<SplitRunCommand>();

                // The pick at x 2500 hits the 1000 mm piece, yet the section command also converts
                // the 2000 mm piece before it because both lie between the same bends; the
                // vertical section stays as trays.
                host.UIDocument.Selection.AddPick(Model.TrayAt(host.Document, new XYZ(2500, 0, 0)));
                Assert.Equal(Result.Succeeded, host.Run<ConvertSectionCommand>());
                Assert.Equal(new[] { "0,0:2000", "2000,0:1000" }, Straights(host, type));
                Assert.Equal(new[] { "3150,150-3150,2150", "3150,2150-3150,3150" }, Model.Trays(host.Document));
                Assert.True(Model.IsOneConnectedRun(host.Document));

                host.UIDocument.Selection.AddPick(Model.TrayAt(host.Document, new XYZ(3150, 2500, 0)));
                // The pick at y 2500 hits the upper vertical piece (2150 to 3150), and only that
                // tray becomes a 1000 mm straight.
                Assert.Equal(Result.Succeeded, host.Run<ConvertSingleCommand>());
                Assert.Equal(new[] { "0,0:2000", "2000,0:1000", "3150,2150:1000" }, Straights(host, type));
                Assert.Equal(new[] { "3150,150-3150,2150" }, Model.Trays(host.Document));
                Assert.True(Model.IsOneConnectedRun(host.Document));
            });
        }

        [Fact]
        public void A_tray_outside_the_standard_lengths_is_listed_and_kept_unless_the_user_setting_allows_it()
        {
            // The second tray runs from y 150 to 3000, i.e. 2850 mm; both setting blocks below
            // work on this one model.
            var (host, type, trays) = Draw(new XYZ(0, 0, 0), new XYZ(1650, 0, 0), new XYZ(1650, 3000, 0));
            WithSetting(false, _ =>
            {
                host.UIDocument.Selection.AddPick(trays[0]);
                Assert.Equal(Result.Succeeded, host.Run<ConvertRunCommand>());

                Assert.Equal(new[] { "1650,150-1650,3000" }, Model.Trays(host.Document));
                Assert.Equal(new[] { "0,0:1500" }, Straights(host, type));
                // With the setting off, the run still converts the 1500 mm tray but keeps the 2850
                // mm one and names it by id and length in a single dialog.
                Assert.Contains($"ElementId: {trays[1].Id} | Length: 2850", Assert.Single(TaskDialog.Shown).MainContent);
                Assert.True(Model.IsOneConnectedRun(host.Document));
            });
            WithSetting(true, _ =>
            {
                host.UIDocument.Selection.AddPick(trays[1]);
                // With the setting on, picking the kept tray converts it to a 2850 mm straight,
                // and the dialog count stays at one.
                host.Run<ConvertRunCommand>();

                Assert.Empty(Model.Trays(host.Document));
                Assert.Equal(new[] { "0,0:1500", "1650,150:2850" }, Straights(host, type));
                Assert.Single(TaskDialog.Shown);
            });
        }

        [Fact]
        public void Revert_run_puts_back_trays_of_the_system_type_between_the_same_points()
        {
            WithSetting(false, _ =>
            {
                var (host, type, trays) = Draw(U);
                host.UIDocument.Selection.AddPick(trays[0]);
                host.Run<ConvertRunCommand>();
                // Any straight of the converted run serves as the pick for reverting the whole
                // run.
                host.UIDocument.Selection.AddPick(Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Straight))[0]);

                Assert.Equal(Result.Succeeded, host.Run<RevertRunCommand>());

                Assert.Empty(Straights(host, type));
                // Each tray comes back between its straight's original end points, in the
                // direction it was drawn.
                Assert.Equal(new[] { "0,0-1500,0", "1500,1800-0,1800", "1650,150-1650,1650" }, Model.Trays(host.Document).OrderBy(s => s).ToArray());
                var definition = host.FirstType();
                Assert.All(new FilteredElementCollector(host.Document).OfClass(typeof(CableTray)).Cast<CableTray>(), t =>
                {
                    Assert.Equal(type.Id, t.GetTypeId());
                    // Width and height are read in feet and compared in millimetres to six
                    // decimals.
                    Assert.Equal(definition.Width, t.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble() * 304.8, 6);
                    Assert.Equal(definition.Height, t.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble() * 304.8, 6);
                });
                // Only the two elbows remain as fittings.
                Assert.Equal(2, Model.Fittings(host.Document, null).Count);
                Assert.True(Model.IsOneConnectedRun(host.Document));
            });
        }

        [Fact]
        public void Revert_turns_a_vertical_tray_as_the_straight_it_replaces()
        {
            WithSetting(false, _ =>
            {
                var (host, _, trays) = Draw(new XYZ(0, 0, 0), new XYZ(1650, 0, 0), new XYZ(1650, 0, 1650), new XYZ(1650, 1650, 1650));
                // BasisY of the vertical tray's first connector records which way it faces before
                // conversion.
                var facing = Model.Connectors(trays[1]).First().CoordinateSystem.BasisY;
                host.UIDocument.Selection.AddPick(trays[0]);
                host.Run<ConvertRunCommand>();
                // Picks the fitting whose location lies at Z 130 mm, within 1e-6 mm.
                host.UIDocument.Selection.AddPick(Model.Fittings(host.Document, null).First(f => Math.Abs(((LocationPoint)f.Location).Point.Z * 304.8 - 130) < 1e-6));

                host.Run<RevertSingleCommand>();

                var vertical = Model.TrayAt(host.Document, new XYZ(1650, 0, 800));
                // The reverted tray, found by a point at Z 800 mm on it, must face the same way as
                // the tray it came from.
                Assert.True(Model.Connectors(vertical).First().CoordinateSystem.BasisY.IsAlmostEqualTo(facing));
                Assert.True(Model.IsOneConnectedRun(host.Document));
            });
        }

        [Fact]
        public void Revert_section_and_element_revert_only_their_scope()
        {
            WithSetting(false, _ =>
            {
                var (host, type, trays) = Draw(U);
                host.UIDocument.Selection.AddPick(trays[0]);
                host.Run<ConvertRunCommand>();
                var straights = Model.Fittings(host.Document, Model.Symbol(host, type, FittingType.Straight));

                host.UIDocument.Selection.AddPick(straights.Single(s => Mm(((LocationPoint)s.Location).Point) == "1650,150"));
                // Reverting the section of the straight at (1650,150) restores only the vertical
                // tray between the two elbows.
                Assert.Equal(Result.Succeeded, host.Run<RevertSectionCommand>());
                Assert.Equal(new[] { "1650,150-1650,1650" }, Model.Trays(host.Document));

                host.UIDocument.Selection.AddPick(straights.Single(s => Mm(((LocationPoint)s.Location).Point) == "0,0"));
                // The single revert then restores only the first straight, leaving the last
                // straight converted.
                Assert.Equal(Result.Succeeded, host.Run<RevertSingleCommand>());
                Assert.Equal(new[] { "0,0-1500,0", "1650,150-1650,1650" }, Model.Trays(host.Document));
                Assert.Equal(new[] { "1500,1800:1500" }, Straights(host, type));
                Assert.True(Model.IsOneConnectedRun(host.Document));
            });
        }
    }
}
