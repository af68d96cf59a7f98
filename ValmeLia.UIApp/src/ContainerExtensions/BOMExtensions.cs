/*
 * Registers the BOM setup in the Onbox container. It builds two BOMDefinition objects for the
 * cable tray fitting category, an order list and an installation list, and adds both to one
 * BOMConfiguration. That configuration is registered as a singleton, and BOMService is registered
 * as the IBOMService implementation. Both definitions are given the same width presets, style set
 * and filter list instances. AddBOM returns the container so registrations can be chained.
 */
using Autodesk.Revit.DB;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Services;
using Nice3point.Revit.Extensions;
using Onbox.Abstractions.V9;
using System.Collections.Generic;

namespace ValmeLia.UIApp.ContainerExtensions
{
    public static class BOMExtensions
    {
        public static IContainer AddBOM(this IContainer container)
        {
            var configuration = new BOMConfiguration<BOMId, HGSharedParameterETIMClass>();
            // Three width presets are picked per field: S is 15 mm, M is 30 mm and L is 40 mm,
            // each used for both the grid and the sheet column. FromMillimeters converts them to
            // Revit's internal length unit.
            var fieldGridFormattingS = new BOMFieldFormatting { GridColumnWidth = UnitExtensions.FromMillimeters(15d), SheetColumnWidth = UnitExtensions.FromMillimeters(15d) };
            var fieldGridFormattingM = new BOMFieldFormatting { GridColumnWidth = UnitExtensions.FromMillimeters(30d), SheetColumnWidth = UnitExtensions.FromMillimeters(30d) };
            var fieldGridFormattingL = new BOMFieldFormatting { GridColumnWidth = UnitExtensions.FromMillimeters(40d), SheetColumnWidth = UnitExtensions.FromMillimeters(40d) };

            var headerStyle = new TableCellStyle { BackgroundColor = new Color(144, 200, 255), IsFontBold = true, FontVerticalAlignment = VerticalAlignmentStyle.Middle };
            // The override flags match the three values set on headerStyle (background colour,
            // bold, vertical alignment), so only those are applied over the default cell style.
            var headerStyleOverrides = new TableCellStyleOverrideOptions { BackgroundColor = true, Bold = true, VerticalAlignment = true };
            // One BOMStyle is passed to every field and count column of both definitions, and its
            // header style also becomes each definition's title header style.
            var styleSet = new BOMStyle { HeaderStyle = new BOMCellStyle(headerStyle, headerStyleOverrides) };
            var styleSetCellStyle = styleSet.HeaderStyle;

            // Order BOM
            var fittingsOrderBOM = new BOMDefinition(BOMId.Order, new ElementId(BuiltInCategory.OST_CableTrayFitting));
            fittingsOrderBOM.AddFields(
                new BOMField(HGSharedParameterETIMClass.RunId, "Run Id", fieldGridFormattingS, styleSet),
                new BOMField(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer", fieldGridFormattingM, styleSet),
                new BOMField(HGSharedParameterETIMClass.ManufacturerReference, "Manufacturer Reference", fieldGridFormattingL, styleSet),
                new BOMField(HGSharedParameterETIMClass.Length, "Length", fieldGridFormattingS, styleSet),
                new BOMField(HGSharedParameterETIMClass.RALNumber, "RAL Number", fieldGridFormattingM, styleSet));

            fittingsOrderBOM.SetTitleHeaderStyle(styleSetCellStyle);
            // The count column uses the small width preset and the shared style; the order list
            // sets IsItemized false here, while the installation list sets it true.
            fittingsOrderBOM.AddCount(null, fieldGridFormattingS, styleSet);
            fittingsOrderBOM.IsItemized = false;
            fittingsOrderBOM.HasStripedRows = true;
            // Grouping entries are added in priority order: run id first, with a header and blank
            // line per run, then manufacturer reference, then length.
            fittingsOrderBOM.AddSortingGrouping(new BOMSortingGrouping(HGSharedParameterETIMClass.RunId) { ShowHeader = true, ShowBlankLine = true });
            fittingsOrderBOM.AddSortingGrouping(new BOMSortingGrouping(HGSharedParameterETIMClass.ManufacturerReference));
            fittingsOrderBOM.AddSortingGrouping(new BOMSortingGrouping(HGSharedParameterETIMClass.Length));


            // The same list instance is handed to both definitions. It keeps rows that have a run
            // id and applies a NotEqual filter with no value to the manufacturer reference. It
            // also drops rows whose reference contains any ReferenceStatus description or the
            // union text.
            var filters = new List<BOMFilter>()
            {
                new BOMFilter(HGSharedParameterETIMClass.RunId, ScheduleFilterType.HasValue, ""),
                new BOMFilter(HGSharedParameterETIMClass.ManufacturerReference, ScheduleFilterType.NotEqual),
                new BOMFilter(HGSharedParameterETIMClass.ManufacturerReference, ScheduleFilterType.NotContains, ReferenceStatus.NotComapatible.GetDescription()),
                new BOMFilter(HGSharedParameterETIMClass.ManufacturerReference, ScheduleFilterType.NotContains, ReferenceStatus.NotExisting.GetDescription()),
                new BOMFilter(HGSharedParameterETIMClass.ManufacturerReference, ScheduleFilterType.NotContains, ReferenceStatus.CommercialStatusIssues.GetDescription()),
                new BOMFilter(HGSharedParameterETIMClass.ManufacturerReference, ScheduleFilterType.NotContains, ReferenceStatus.NoReferenceFound.GetDescription()),
                new BOMFilter(HGSharedParameterETIMClass.ManufacturerReference, ScheduleFilterType.NotContains, "Union - Group of references")
            };
            fittingsOrderBOM.AddFilters(filters);


            // Installation BOM
            var fittingsInstallationBOM = new BOMDefinition(BOMId.Installation, new ElementId(BuiltInCategory.OST_CableTrayFitting));
            // Extends the order columns with position id, level, elevation, size, material,
            // colour, cover count and halogen-free. HalogenFree is the only field given no width
            // preset.
            fittingsInstallationBOM.AddFields(
                new BOMField(HGSharedParameterETIMClass.RunId, "Run Id", fieldGridFormattingS, styleSet),
                new BOMField(HGSharedParameterETIMClass.PositionId, "Position Id", fieldGridFormattingM, styleSet),
                new BOMField(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer", fieldGridFormattingM, styleSet),
                new BOMField(HGSharedParameterETIMClass.ManufacturerReference, "Manufacturer Reference", fieldGridFormattingL, styleSet),
                new BOMField(BuiltInParameter.GENERIC_LEVEL_PARAM, "Level", fieldGridFormattingS, styleSet),
                new BOMField(BuiltInParameter.INSTANCE_ELEVATION_PARAM, "Elevation from Level", fieldGridFormattingL, styleSet),
                new BOMField(HGSharedParameterETIMClass.Length, "Length", fieldGridFormattingS, styleSet),
                new BOMField(HGSharedParameterETIMClass.Width, "Width", fieldGridFormattingS, styleSet),
                new BOMField(HGSharedParameterETIMClass.Depth, "Depth", fieldGridFormattingS, styleSet),
                new BOMField(HGSharedParameterETIMClass.RALNumber, "RAL Number", fieldGridFormattingM, styleSet),
                new BOMField(HGSharedParameterETIMClass.Material, "Material", fieldGridFormattingL, styleSet),
                new BOMField(HGSharedParameterETIMClass.Colour, "Colour", fieldGridFormattingM, styleSet),
                new BOMField(HGSharedParameterETIMClass.NumberOfCovers, "Number of Covers", fieldGridFormattingL, styleSet),
                new BOMField(HGSharedParameterETIMClass.HalogenFree, "Halogen Free", styleSet));

            // Rows are grouped per run with a header and blank line, then ordered by position id
            // within each run.
            fittingsInstallationBOM.AddSortingGrouping(new BOMSortingGrouping(HGSharedParameterETIMClass.RunId) { ShowHeader = true, ShowBlankLine = true });
            fittingsInstallationBOM.AddSortingGrouping(new BOMSortingGrouping(HGSharedParameterETIMClass.PositionId));
            fittingsInstallationBOM.AddFilters(filters);
            fittingsInstallationBOM.SetTitleHeaderStyle(styleSetCellStyle);
            fittingsInstallationBOM.IsItemized = true;
            fittingsInstallationBOM.HasStripedRows = true;

            // Both definitions go into the single configuration, order list first.
            configuration.AddDefinition(fittingsOrderBOM);
            configuration.AddDefinition(fittingsInstallationBOM);

            // The configuration is registered under its concrete generic type, not
            // IBOMConfiguration, so consumers must request BOMConfiguration<BOMId,
            // HGSharedParameterETIMClass>. The service is transient, so each resolve gets a new
            // BOMService.
            container.AddSingleton<BOMConfiguration<BOMId, HGSharedParameterETIMClass>>(configuration);
            container.AddTransient<IBOMService<BOMId, HGSharedParameterETIMClass>, BOMService<BOMId, HGSharedParameterETIMClass>>();

            return container;
        }
    }
}
