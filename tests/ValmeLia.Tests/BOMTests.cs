/*
 * Checks the bill-of-materials commands and service against schedules in the host document. Order
 * gives a non-itemized count schedule of cable tray fittings with fixed columns, sorting, grouping
 * and filters. Installation gives an itemized schedule sorted by run and position. One service
 * builds both kinds with their own sort fields, and without a created system the command shows a
 * warning instead.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Nice3point.Revit.Toolkit.Utils;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Revit.Commands.BOM;
using Xunit;

namespace ValmeLia.Tests
{
    public class BOMTests
    {
        /// <summary>
        /// Every schedule in the document, in collector order.
        /// </summary>
        private static List<ViewSchedule> Schedules(AddInHost host) =>
            new FilteredElementCollector(host.Document).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().ToList();

        /// <summary>
        /// Fields by index, from 0 to the count minus one.
        /// </summary>
        private static IEnumerable<ScheduleField> Fields(ScheduleDefinition definition) =>
            Enumerable.Range(0, definition.GetFieldCount()).Select(definition.GetField);

        /// <summary>
        /// Matches on IntegerValue. Single throws if no field, or more than one, has the id.
        /// </summary>
        private static string Heading(ScheduleDefinition definition, ScheduleFieldId id) =>
            Fields(definition).Single(f => f.FieldId.IntegerValue == id.IntegerValue).ColumnHeading;

        [Fact]
        public void Order_creates_a_grouped_count_schedule_of_the_fittings_and_a_second_one_under_a_new_name()
        {
            var host = AddInHost.Start();
            // A created system is needed; the last test shows that without one no schedule is
            // made.
            host.CreateSystem(host.FirstType());

            Assert.Equal(Result.Succeeded, host.Run<BOMOrderCommand>());
            // Running it again does not clash on the name. The second schedule gets " 1" appended.
            Assert.Equal(Result.Succeeded, host.Run<BOMOrderCommand>());

            var schedules = Schedules(host);
            Assert.Equal(new[] { "ValmeLia - BOM Order", "ValmeLia - BOM Order 1" }, schedules.Select(s => s.Name));
            var schedule = schedules[0];
            var definition = schedule.Definition;
            Assert.Equal(new ElementId(BuiltInCategory.OST_CableTrayFitting), definition.CategoryId);
            // The sixth column is the count field, which has no heading, hence null.
            Assert.Equal(new[] { "Run Id", "Manufacturer", "Manufacturer Reference", "Length", "RAL Number", null }, Fields(definition).Select(f => f.ColumnHeading));
            Assert.Equal(ScheduleFieldType.Count, Fields(definition).Last().FieldType);
            Assert.False(definition.IsItemized);
            Assert.True(schedule.HasStripedRows);
            // GridColumnWidth is in feet. Multiplying by 304.8 gives 15 mm, compared to six
            // decimal places.
            Assert.Equal(15, Fields(definition).First().GridColumnWidth * 304.8, 6);
            // Body cell (0, 5) is in the count column, the sixth field.
            Assert.True(schedule.GetTableData().GetSectionData(SectionType.Body).GetTableCellStyle(0, 5).IsFontBold);

            var sorting = Enumerable.Range(0, definition.GetSortGroupFieldCount()).Select(definition.GetSortGroupField).ToList();
            Assert.Equal(new[] { "Run Id", "Manufacturer Reference", "Length" }, sorting.Select(s => Heading(definition, s.FieldId)));
            // Only the Run Id group shows a header and a blank line. Manufacturer Reference groups
            // do not.
            Assert.True(sorting[0].ShowHeader && sorting[0].ShowBlankLine);
            Assert.False(sorting[1].ShowHeader);

            var filters = Enumerable.Range(0, definition.GetFilterCount()).Select(definition.GetFilter).ToList();
            // The first filter requires a Run Id. Every later filter tests Manufacturer Reference.
            Assert.Equal(("Run Id", ScheduleFilterType.HasValue), (Heading(definition, filters[0].FieldId), filters[0].FilterType));
            Assert.Equal((ScheduleFilterType.NotEqual, null), (filters[1].FilterType, filters[1].GetStringValue()));
            // Five NotContains filters drop these reference values from the count.
            Assert.Equal(new[] { "Not_Compatible", "Not_Existing", "Commercial_Status_Issues", "NO REFERENCE FOUND", "Union - Group of references" },
                filters.Where(f => f.FilterType == ScheduleFilterType.NotContains).Select(f => f.GetStringValue()));
            Assert.All(filters.Skip(1), f => Assert.Equal("Manufacturer Reference", Heading(definition, f.FieldId)));
            Assert.True(schedule.GetTableData().GetSectionData(SectionType.Header).GetTableCellStyle(0, 0).IsFontBold);
        }

        [Fact]
        public void Installation_creates_an_itemized_schedule_sorted_by_run_and_position()
        {
            var host = AddInHost.Start();
            host.CreateSystem(host.FirstType());

            Assert.Equal(Result.Succeeded, host.Run<BOMInstallationCommand>());

            var schedule = Schedules(host).Single();
            var definition = schedule.Definition;
            Assert.Equal("ValmeLia - BOM Installation", schedule.Name);
            Assert.Equal(new[] { "Run Id", "Position Id", "Manufacturer", "Manufacturer Reference", "Level", "Elevation from Level", "Length", "Width", "Depth",
                "RAL Number", "Material", "Colour", "Number of Covers", "Halogen Free" }, Fields(definition).Select(f => f.ColumnHeading));
            Assert.True(definition.IsItemized);
            Assert.Equal(new[] { "Run Id", "Position Id" },
                Enumerable.Range(0, definition.GetSortGroupFieldCount()).Select(i => Heading(definition, definition.GetSortGroupField(i).FieldId)));
        }

        [Fact]
        public void One_service_sorts_a_second_schedule_by_its_own_fields()
        {
            var host = AddInHost.Start();
            host.CreateSystem(host.FirstType());
            var bomService = host.Resolve<IBOMService<BOMId, HGSharedParameterETIMClass>>();

            // Both schedules are made in one transaction without settings.
            TransactionManager.Modify(host.Document).Commit((doc, _) =>
            {
                // Installation is built first, so Order must not pick up its Run Id / Position Id
                // sorting.
                bomService.Create(bomService.NewBOM(BOMId.Installation), doc, "Installation");
                bomService.Create(bomService.NewBOM(BOMId.Order), doc, "Order");
            });

            var definition = Schedules(host).Single(s => s.Name == "Order").Definition;
            Assert.Equal(new[] { "Run Id", "Manufacturer Reference", "Length" },
                Enumerable.Range(0, definition.GetSortGroupFieldCount()).Select(i => Heading(definition, definition.GetSortGroupField(i).FieldId)));
        }

        [Fact]
        public void Without_a_registered_system_a_warning_is_shown_instead_of_a_schedule()
        {
            var host = AddInHost.Start();

            // The command still succeeds; the warning dialog replaces the schedule.
            Assert.Equal(Result.Succeeded, host.Run<BOMOrderCommand>());

            Assert.Empty(Schedules(host));
            var dialog = Assert.Single(TaskDialog.Shown);
            Assert.Equal(TaskDialogIcon.TaskDialogIconWarning, dialog.MainIcon);
            Assert.Contains("at least one cable management run", dialog.MainContent);
        }
    }
}
