/*
 * Tests that creating a system from a type definition stores its data on the new type and in the
 * project, and that the reference tray drawn for it takes the definition's type and size and is
 * hidden in the active view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Nice3point.Revit.Toolkit.Utils;
using Onbox.Revit.V9.ExtensibleStorage;
using ValmeLia.Core.DataManager.Data.Models;
using ValmeLia.UIApp.Abstractions;
using Xunit;

namespace ValmeLia.Tests
{
    public class DrawRunTests
    {
        [Fact]
        public void CreateSystem_makes_a_type_with_the_range_families_and_stores_it_once()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var factory = host.Resolve<ICableManagementSystemFactory>();

            var type = host.CreateSystem(definition);

            // Load reads the data stored on the type; its family map has eight entries, each
            // resolving to a family symbol.
            var systemData = host.Resolve<IRevitJsonStorage<ValmeLiaSystemDataExtensions>>().Load(type);
            Assert.Equal(definition.TypeName, systemData.TypeDefinition.TypeName);
            Assert.Equal(8, systemData.Families.Count);
            Assert.All(systemData.Families.Keys, id => Assert.IsType<FamilySymbol>(host.Document.GetElement(id)));
            // The project information's ValidSystems list holds the new type's UniqueId.
            Assert.Contains(type.UniqueId, host.Resolve<IRevitJsonStorage<BrarorenProjectExtensions>>().Load(host.Document.ProjectInformation).ValidSystems);
            // Looking the type up again from the definition returns the same element rather than a
            // new one.
            Assert.Equal(type.Id, factory.GetCMTypeFromDefinition(host.Document, definition).Id);
        }

        [Fact]
        public void The_reference_tray_has_the_type_and_size_of_the_definition()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);

            // Assigned inside the commit callback so the tray can be checked after the
            // transaction.
            CableTray tray = null;
            TransactionManager.Modify(host.Document, settings => settings.Transaction.SetName("Draw run"))
                .Commit((doc, transaction) => tray = host.Resolve<IDrawingService>().CreateReferenceCableTray(type, definition, view: doc.ActiveView));

            Assert.Equal(type.Id, tray.GetTypeId());
            Assert.Equal(definition.Width, tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble() * 304.8, 6);
            Assert.Equal(definition.Height, tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble() * 304.8, 6);
            Assert.True(tray.IsHidden(host.Document.ActiveView));
        }
    }
}
