/*
 * Checks that the overwrite service moves a cable tray run onto another system, and that the
 * factory reads a pick-up definition back from storage. Each test starts its own AddInHost, builds
 * a system from a type definition and draws a run from millimetre points. Some tests then place an
 * end cap, split and convert the run, or edit a system's stored family list. Then Overwrite is
 * called on one element, and the trays and fittings are read back. OtherType supplies a second
 * definition of the same material but another width. Fittings looks up each fitting's kind through
 * the stored family list of the system it is given, so a fitting whose type is not in that list
 * cannot be looked up.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Revit.V9.ExtensibleStorage;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Revit.Commands.Modify.Convert;
using ValmeLia.UIApp.Revit.Commands.Modify.Split;
using Xunit;

namespace ValmeLia.Tests
{
    public class OverwriteTests
    {
        /// <summary>
        /// Returns the first definition in the run settings whose width differs from first's while
        /// its material matches, and gives it first's SelectedCountry. First throws
        /// InvalidOperationException when no such definition exists. The differing width is what
        /// the tests later compare on the retyped trays.
        /// </summary>
        private static TypeDefinition OtherType(AddInHost host, TypeDefinition first)
        {
            var type = host.Resolve<IRunSettingsDataProviderService>().AllTypes.First(t => t.Width != first.Width && t.Material == first.Material);
            type.SelectedCountry = first.SelectedCountry;
            return type;
        }

        // The run's fittings as kind (from the system's stored family list), location and open connectors.
        private static List<(string Kind, XYZ Location, int Open)> Fittings(AddInHost host, CableTrayType system)
        {
            // Families maps each family type's UniqueId to a kind name such as "Horizontal Bend";
            // the indexer below needs every fitting's type to be a key here.
            var kinds = host.Resolve<IRevitJsonStorage<ValmeLiaSystemDataExtensions>>().Load(system).Families;
            // Every FamilyInstance in the document is read, not only those of this system, and the
            // list is sorted by kind alone; OrderBy is stable, so fittings of one kind keep the
            // collector's order. Open counts connectors whose IsConnected is false, e.g. 1 for a
            // bend with one free leg.
            return new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Select(f => (kinds[host.Document.GetElement(f.GetTypeId()).UniqueId], ((LocationPoint)f.Location).Point,
                    f.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Count(c => !c.IsConnected)))
                .OrderBy(f => f.Item1).ToList();
        }

        // Takes one kind (as stored, e.g. "End Cap") out of a system's stored family list, as for a range without it.
        private static void Unconfigure(AddInHost host, CableTrayType system, string kind)
        {
            var storage = host.Resolve<IRevitJsonStorage<ValmeLiaSystemDataExtensions>>();
            // Revit allows no document change outside a transaction, so Load, edit and Save all
            // run inside this committed callback.
            TransactionManager.Modify(host.Document).Commit((doc, _) =>
            {
                var data = storage.Load(system);
                // Single throws unless exactly one entry carries this kind, so the kind must be
                // spelled as stored; the entry is then removed by its key.
                data.Families.Remove(data.Families.Single(f => f.Value == kind).Key);
                storage.Save(system, data);
            });
        }

        /// <summary>
        /// Three trays meet at two horizontal bends and an end cap sits at the origin; the
        /// overwrite starts from the middle tray and must reach both ends.
        /// </summary>
        [Fact]
        public void Overwrite_retypes_every_element_of_the_run_with_the_new_system_and_keeps_it_connected()
        {
            var host = AddInHost.Start();
            var oldDefinition = host.FirstType();
            var oldType = host.CreateSystem(oldDefinition);
            var trays = host.DrawRun(oldType, oldDefinition, new XYZ(0, 0, 0), new XYZ(3000, 0, 0), new XYZ(3000, 2000, 0), new XYZ(6000, 2000, 0));
            var factory = host.Resolve<ICableManagementSystemFactory>();
            // The queued point is where the following PlaceFitting call puts the end cap: the free
            // start of the first tray.
            host.UIDocument.AddPlacement(XYZ.Zero);
            factory.PlaceFitting(factory.GetSystemFitting(oldType, FittingType.End), oldDefinition, host.UIDocument);
            var newDefinition = OtherType(host, oldDefinition);
            var newType = host.CreateSystem(newDefinition);

            host.Resolve<IOverwriteService>().Overwrite(trays[1], newDefinition, newType);

            var runTrays = new FilteredElementCollector(host.Document).OfClass(typeof(CableTray)).Cast<CableTray>().ToList();
            // Three trays before and after, each with the new type id and the new definition's
            // width.
            Assert.Equal(3, runTrays.Count);
            Assert.All(runTrays, t =>
            {
                Assert.Equal(newType.Id, t.GetTypeId());
                // The width parameter is in feet; times 304.8 gives millimetres, compared to six
                // decimal places.
                Assert.Equal(newDefinition.Width, t.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble() * 304.8, 6);
            });
            // The kinds are read through the new system's list, so all three fittings must now be
            // that system's families, sorted by kind.
            Assert.Equal(new[] { "End Cap", "Horizontal Bend", "Horizontal Bend" }, Fittings(host, newType).Select(f => f.Kind));
            // Every fitting connector, the end cap's too, is joined to a new tray.
            Assert.All(new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .SelectMany(f => f.MEPModel.ConnectorManager.Connectors.Cast<Connector>()),
                c => Assert.Contains(c.AllRefs.Cast<Connector>().Single().Owner, runTrays));
        }

        /// <summary>
        /// The first leg is split with a union at 2000 mm, the second leg stays whole, and the
        /// whole run is then converted into fittings.
        /// </summary>
        [Fact]
        public void Overwrite_of_a_split_converted_run_splits_it_at_the_same_points_and_converts_it_again()
        {
            var host = AddInHost.Start();
            var oldDefinition = host.FirstType();
            var oldType = host.CreateSystem(oldDefinition);
            var trays = host.DrawRun(oldType, oldDefinition, new XYZ(0, 0, 0), new XYZ(3500, 0, 0), new XYZ(3500, 1500, 0));
            host.UIDocument.Selection.AddPick(trays[0], new XYZ(100, 0, 0) / 304.8);
            Assert.Equal(Result.Succeeded, host.Run<SplitRunCommand>());
            host.UIDocument.Selection.AddPick(trays[1]);
            Assert.Equal(Result.Succeeded, host.Run<ConvertRunCommand>());
            // before is read through the old system's list and after through the new one's; equal
            // kinds show each fitting was swapped for its counterpart.
            var before = Fittings(host, oldType);
            var newDefinition = OtherType(host, oldDefinition);
            var newType = host.CreateSystem(newDefinition);

            // The user may pick any element; here the union on the first leg, whose closest run end
            // is the start of the first leg.
            var union = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance))
                .First(f => ((LocationPoint)f.Location).Point.IsAlmostEqualTo(new XYZ(2000, 0, 0) / 304.8));
            host.Resolve<IOverwriteService>().Overwrite(union, newDefinition, newType);

            // Conversion left no CableTray, and the overwrite must not bring any back.
            Assert.Empty(new FilteredElementCollector(host.Document).OfClass(typeof(CableTray)));
            var after = Fittings(host, newType);
            // Before: the bend, three straights (two from the split first leg, one for the second
            // leg) and the union.
            Assert.Equal(new[] { "Horizontal Bend", "Straight", "Straight", "Straight", "Union" }, before.Select(f => f.Kind));
            Assert.Equal(before.Select(f => f.Kind), after.Select(f => f.Kind));
            // The union is still at 2000 mm, so the new run is cut at the old point.
            Assert.True(after.Single(f => f.Kind == "Union").Location.IsAlmostEqualTo(new XYZ(2000, 0, 0) / 304.8));
            // Only the two ends of the run stay open.
            Assert.Equal(2, after.Sum(f => f.Open));
        }

        /// <summary>
        /// The tee run comes already converted from EnumerateTests; the overwrite starts from the
        /// tee, found as the one fitting with three connectors.
        /// </summary>
        [Fact]
        public void Overwrite_of_a_branched_converted_run_retypes_the_tee_and_converts_every_leg_again()
        {
            var host = AddInHost.Start();
            var oldDefinition = host.FirstType();
            var oldType = host.CreateSystem(oldDefinition);
            EnumerateTests.ConvertedTeeRun(host, oldDefinition, oldType);
            var before = Fittings(host, oldType);
            var newDefinition = OtherType(host, oldDefinition);
            var newType = host.CreateSystem(newDefinition);

            var fittings = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            // Single throws if more than one fitting, or none, has three connectors.
            var tee = fittings.Single(f => f.MEPModel.ConnectorManager.Connectors.Size == 3);
            host.Resolve<IOverwriteService>().Overwrite(tee, newDefinition, newType);

            Assert.Empty(new FilteredElementCollector(host.Document).OfClass(typeof(CableTray)));
            var after = Fittings(host, newType);
            Assert.Equal(new[] { "Horizontal Bend", "Straight", "Straight", "Straight", "Straight", "Tee" }, before.Select(f => f.Kind));
            Assert.Equal(before.Select(f => f.Kind), after.Select(f => f.Kind));
            // The tee element is still valid, so it was retyped in place rather than deleted and
            // placed again.
            Assert.True(tee.IsValidObject);
            // Only the three leg ends stay open.
            Assert.Equal(3, after.Sum(f => f.Open));
        }

        /// <summary>
        /// A single tray with no fittings stays the same element and takes both width and height
        /// from the new definition.
        /// </summary>
        [Fact]
        public void Overwrite_retypes_a_lone_tray_in_place()
        {
            var host = AddInHost.Start();
            var oldDefinition = host.FirstType();
            var tray = host.DrawRun(host.CreateSystem(oldDefinition), oldDefinition, new XYZ(0, 0, 0), new XYZ(1500, 0, 0)).Single();
            var newDefinition = OtherType(host, oldDefinition);
            var newType = host.CreateSystem(newDefinition);

            host.Resolve<IOverwriteService>().Overwrite(tray, newDefinition, newType);

            Assert.True(tray.IsValidObject);
            Assert.Equal(newType.Id, tray.GetTypeId());
            Assert.Equal(newDefinition.Width, tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble() * 304.8, 6);
            Assert.Equal(newDefinition.Height, tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble() * 304.8, 6);
        }

        [Fact]
        public void Overwrite_keeps_the_old_type_of_a_bend_the_new_system_lacks_and_retypes_the_rest_of_the_run()
        {
            var host = AddInHost.Start();
            var oldDefinition = host.FirstType();
            var oldType = host.CreateSystem(oldDefinition);
            // A tray ending in an inside vertical bend whose riser has been removed.
            var trays = host.DrawRun(oldType, oldDefinition, new XYZ(0, 0, 0), new XYZ(1650, 0, 0), new XYZ(1650, 0, 1650));
            // Deleting the riser in its own transaction leaves the bend with one open connector.
            TransactionManager.Modify(host.Document).Commit((doc, _) => doc.Delete(trays[1].Id));
            var newDefinition = OtherType(host, oldDefinition);
            var newType = host.CreateSystem(newDefinition);
            // The new system's list now lacks the bend's kind, so the overwrite has no counterpart
            // for it.
            Unconfigure(host, newType, "Inside Vertical Bend");

            host.Resolve<IOverwriteService>().Overwrite(trays[0], newDefinition, newType);

            var tray = new FilteredElementCollector(host.Document).OfClass(typeof(CableTray)).Cast<CableTray>().Single();
            Assert.Equal(newType.Id, tray.GetTypeId());
            Assert.Equal(newDefinition.Width, tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble() * 304.8, 6);
            // With null, Model.Fittings returns every fitting; the only one left keeps the old
            // system's inside vertical bend symbol while its tray takes the new type.
            Assert.Equal(Model.Symbol(host, oldType, FittingType.InsideVerticalBend), Model.Fittings(host.Document, null).Single().GetTypeId());
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }

        /// <summary>
        /// Here the end cap is in the run but missing from the old system's list, the reverse of
        /// the previous case.
        /// </summary>
        [Fact]
        public void Overwrite_retypes_a_run_with_an_end_cap_when_the_old_system_has_no_end_cap()
        {
            var host = AddInHost.Start();
            var oldDefinition = host.FirstType();
            var oldType = host.CreateSystem(oldDefinition);
            var trays = host.DrawRun(oldType, oldDefinition, new XYZ(0, 0, 0), new XYZ(3000, 0, 0), new XYZ(3000, 2000, 0));
            var factory = host.Resolve<ICableManagementSystemFactory>();
            host.UIDocument.AddPlacement(XYZ.Zero);
            factory.PlaceFitting(factory.GetSystemFitting(oldType, FittingType.End), oldDefinition, host.UIDocument);
            var newDefinition = OtherType(host, oldDefinition);
            var newType = host.CreateSystem(newDefinition);
            // End Cap leaves the old list only after the cap was placed, so the cap exists but has
            // no stored kind under the old system.
            Unconfigure(host, oldType, "End Cap");

            host.Resolve<IOverwriteService>().Overwrite(trays[1], newDefinition, newType);

            var runTrays = new FilteredElementCollector(host.Document).OfClass(typeof(CableTray)).Cast<CableTray>().ToList();
            Assert.All(runTrays, t => Assert.Equal(newType.Id, t.GetTypeId()));
            Assert.Equal(2, runTrays.Count);
            Assert.True(Model.IsOneConnectedRun(host.Document));
        }

        /// <summary>
        /// A second system is created so that a definition read back can be told apart from the
        /// other stored one.
        /// </summary>
        [Fact]
        public void Pick_up_reads_the_type_definition_of_a_tray_and_of_a_fitting_from_storage()
        {
            var host = AddInHost.Start();
            var first = host.FirstType();
            var second = OtherType(host, first);
            var firstType = host.CreateSystem(first);
            host.CreateSystem(second);
            var trays = host.DrawRun(firstType, first, new XYZ(0, 0, 0), new XYZ(2000, 0, 0), new XYZ(2000, 2000, 0));
            // The elbow is the owner of the connector joined to connector 1 of the first tray.
            var elbow = trays[0].ConnectorManager.Lookup(1).AllRefs.Cast<Connector>().Single().Owner;
            var factory = host.Resolve<ICableManagementSystemFactory>();
            // Level, level offset and tray type are not picked up; with GetCableTrayType off the
            // result's CableTrayType is expected to be null.
            var pickUp = new SelectionDataConfiguration { GetLevel = false, GetLevelZOffset = false, GetCableTrayType = false };

            Assert.Equal(first.TypeName, factory.GetElementData(trays[1], pickUp).Definition.TypeName);
            Assert.Equal(first.TypeName, factory.GetElementData(elbow, pickUp).Definition.TypeName);
            Assert.Null(factory.GetElementData(elbow, pickUp).CableTrayType);
        }
    }
}
