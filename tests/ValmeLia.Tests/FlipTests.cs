using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Revit.Commands.Modify.Flip;
using Xunit;

namespace ValmeLia.Tests
{
    public class FlipTests
    {
        private static readonly Guid ChangeCoverSide = new Guid("c23ddc42-0f19-517c-a966-9e5686935552");

        [Fact]
        public void Flip_T_turns_a_free_branch_to_the_other_side_and_keeps_the_tee_in_the_run()
        {
            var host = AddInHost.Start();
            var definition = host.FirstType();
            var type = host.CreateSystem(definition);
            var before = host.DrawRun(type, definition, new XYZ(0, 0, 3000), new XYZ(2000, 0, 3000)).Single();
            var after = host.DrawRun(type, definition, new XYZ(2300, 0, 3000), new XYZ(4000, 0, 3000)).Single();
            var factory = host.Resolve<ICableManagementSystemFactory>();
            // The tee's run connectors sit 150 mm either side of its origin, on the two tray ends.
            host.UIDocument.AddPlacement(new XYZ(2150, 0, 3000) / 304.8);
            factory.PlaceFitting(factory.GetSystemFitting(type, FittingType.Tee), definition, host.UIDocument);
            var tee = new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();
            Assert.Equal(new XYZ(2150, 150, 3000).ToString(), Mm(Connector(tee, 2).Origin));

            host.UIDocument.Selection.AddPick(tee);
            Assert.Equal(Result.Succeeded, host.Run<FlipTCommand>());

            Assert.Equal(new XYZ(2150, -150, 3000).ToString(), Mm(Connector(tee, 2).Origin));
            Assert.Equal(new XYZ(2000, 0, 3000).ToString(), Mm(Connector(tee, 1).Origin));
            Assert.Equal(1, tee.get_Parameter(ChangeCoverSide).AsInteger());
            Assert.True(Connector(tee, 1).IsConnectedTo(before.ConnectorManager.Lookup(1)));
            Assert.True(Connector(tee, 3).IsConnectedTo(after.ConnectorManager.Lookup(0)));
            Assert.False(Connector(tee, 2).IsConnected);
        }

        private static Connector Connector(FamilyInstance instance, int id) => instance.MEPModel.ConnectorManager.Lookup(id);

        private static string Mm(XYZ point) => new XYZ(Math.Round(point.X * 304.8, 3), Math.Round(point.Y * 304.8, 3), Math.Round(point.Z * 304.8, 3)).ToString();
    }
}
