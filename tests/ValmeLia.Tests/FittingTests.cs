/*
 * Tests placing tees and end caps of a system on free tray ends. Two single-tray systems are
 * drawn; PlaceFitting puts a fitting at each queued point and returns the ids it counts invalid,
 * which the test expects to be every one not attached to a tray of the fitting's own system.
 * RemoveInvalidFittings deletes those inside a named transaction and returns the ids it removed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models.Enums;
using Xunit;

namespace ValmeLia.Tests
{
    public class FittingTests
    {
        [Fact]
        public void Tees_and_end_covers_on_free_tray_ends_are_valid_and_only_the_invalid_ones_are_removed()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            var tray = host.DrawRun(type, definition, new XYZ(0, 0, 3000), new XYZ(2000, 0, 3000)).Single();
            // A second system from the BRX-S2 definition, given the first definition's country,
            // draws the tray the foreign tee lands on.
            var otherDefinition = host.Resolve<IRunSettingsDataProviderService>().AllTypes.Single(t => t.ShortCode == "BRX-S2");
            otherDefinition.SelectedCountry = definition.SelectedCountry;
            var otherTray = host.DrawRun(host.CreateSystem(otherDefinition), otherDefinition, new XYZ(0, 2000, 3000), new XYZ(2000, 2000, 3000)).Single();
            var factory = host.Resolve<ICableManagementSystemFactory>();
            var tee = factory.GetSystemFitting(type, FittingType.Tee);
            var cap = factory.GetSystemFitting(type, FittingType.End);

            Assert.Equal(ReferenceStatus.Valid, factory.GetFittingStatus(tee));
            Assert.Equal(ReferenceStatus.Valid, factory.GetFittingStatus(cap));
            Assert.Empty(Instances(host.Document));

            // A tee's run connector sits reach + width / 2 = 150 mm before its origin.
            host.UIDocument.AddPlacement(new XYZ(2150, 0, 3000) / 304.8);
            // Like the first point, this puts the tee's run connector on a tray end at x 2000,
            // here on the other system's tray; the third point touches no tray.
            host.UIDocument.AddPlacement(new XYZ(2150, 2000, 3000) / 304.8);
            host.UIDocument.AddPlacement(new XYZ(5000, 5000, 3000) / 304.8);
            var invalid = factory.PlaceFitting(tee, definition, host.UIDocument);
            // The cap at the origin is off any tray, while the one at (0,0,3000) lands on the
            // tray's start.
            host.UIDocument.AddPlacement(XYZ.Zero);
            host.UIDocument.AddPlacement(new XYZ(0, 0, 3000) / 304.8);
            var invalidCaps = factory.PlaceFitting(cap, definition, host.UIDocument);

            var tees = Instances(host.Document).Where(i => i.GetTypeId() == tee.Id).ToList();
            var caps = Instances(host.Document).Where(i => i.GetTypeId() == cap.Id).ToList();
            Assert.Equal(3, tees.Count);
            Assert.Equal(2, caps.Count);
            var validTee = tees.Single(t => PartnerOf(t, 1) == tray.Id);
            var validCap = caps.Single(c => PartnerOf(c, 1) == tray.Id);
            Assert.Equal(otherTray.Id, PartnerOf(tees.Single(t => t.Id != validTee.Id && PartnerOf(t, 1) != null), 1));
            // Both other tees, including the one attached to the other system's tray, are reported
            // invalid.
            Assert.Equal(tees.Where(t => t.Id != validTee.Id).Select(t => t.Id).OrderBy(i => i.IntegerValue), invalid.OrderBy(i => i.IntegerValue));
            Assert.Equal(caps.Single(c => c.Id != validCap.Id).Id, Assert.Single(invalidCaps));

            List<ElementId> removed = null;
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("ValmeLia - Clear Invalid Tee"))
                .Commit((doc, _) => removed = factory.RemoveInvalidFittings(invalid.Concat(invalidCaps), doc).ToList());

            // Ids come back in the order they were passed in.
            Assert.Equal(invalid.Concat(invalidCaps), removed);
            Assert.Equal(new[] { validTee.Id, validCap.Id }, Instances(host.Document).Select(i => i.Id).OrderBy(i => i.IntegerValue));
            // After removal the tray's end connector 1 still meets the valid tee and its start
            // connector 0 the valid cap.
            Assert.Equal(validTee.Id, PartnerOf(tray, 1));
            Assert.Equal(validCap.Id, PartnerOf(tray, 0));
        }

        private static List<FamilyInstance> Instances(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();

        private static ElementId PartnerOf(Element element, int connectorId)
        {
            var manager = element is CableTray tray ? tray.ConnectorManager : ((FamilyInstance)element).MEPModel.ConnectorManager;
            // Returns the owner of the first connector attached to the given one, or null when it
            // is unattached.
            return manager.Lookup(connectorId).AllRefs.Cast<Connector>().FirstOrDefault()?.Owner.Id;
        }
    }
}
