using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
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
            return new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance))
                .OrderBy(e => ((LocationPoint)e.Location).Point.X + ((LocationPoint)e.Location).Point.Y).ToList();
        }

        private static string Value(AddInHost host, Element element, HGSharedParameterETIMClass parameter) =>
            host.Resolve<ISharedParametersFactory<HGSharedParameterETIMClass>>().GetParameter(parameter, element, "EN").AsString();

        [Fact]
        public void Enumerate_writes_run_id_and_positions_along_the_run_from_the_end_closest_to_the_pick()
        {
            var host = AddInHost.Start();
            var run = ConvertedRun(host);
            Assert.Equal(5, run.Count);

            host.UIDocument.Selection.AddPick(run[3]);
            host.Resolve<IEnumerateService>().Enumerate(host.UIDocument, "R1", 10, 5, "P-", "-A");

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
            service.Enumerate(host.UIDocument, " ", 7, 0, "", "");
            host.UIDocument.Selection.AddEscape();
            service.Enumerate(host.UIDocument, "R2", 1, 1, "X", "");

            Assert.All(run, e => Assert.Equal("R1", Value(host, e, HGSharedParameterETIMClass.RunId)));
            Assert.All(run, e => Assert.Equal("7", Value(host, e, HGSharedParameterETIMClass.PositionId)));
        }
    }
}
