/*
 * Builds Revit schedule views (bills of materials) from configured BOMDefinition entries. NewBOM
 * picks a definition by enum id, CreateName finds a free schedule name, and Create makes the
 * schedule, adds its fields, then applies display settings, sort/group fields, filters and a title
 * style. Fields added during Create are collected in _fields, and sorting and filter lookups
 * search only that list, so fields must be added before those steps run. A parameter is either a
 * BuiltInParameter, matched by parameter id, or a TEnumSharedParameters value, matched by the GUID
 * the shared-parameters factory returns for the "EN" key.
 */
using ValmeLia.Core.Extensions;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Configurations;
using ValmeLia.UIApp.Models.Enums;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValmeLia.UIApp.Services
{
    public class BOMService<TEnumId, TEnumSharedParameters> : IBOMService<TEnumId, TEnumSharedParameters>
        where TEnumId : Enum where TEnumSharedParameters : Enum
    {
        /// <summary>
        /// Keeps the fields added by the current Create call. Sort and filter lookups search this
        /// list.
        /// </summary>
        private IList<ScheduleField> _fields;
        private IBOMConfiguration<TEnumId, TEnumSharedParameters> _configuration;
        private ISharedParametersFactory<TEnumSharedParameters> _sharedParametersFactory;
        private ICollectorService _collectorService;

        public BOMService(BOMConfiguration<TEnumId, TEnumSharedParameters> configuration, ISharedParametersFactory<TEnumSharedParameters> sharedParametersFactory, ICollectorService collectorService)
        {
            _configuration = configuration;
            _sharedParametersFactory = sharedParametersFactory;
            _collectorService = collectorService;
            _fields = new List<ScheduleField>();
        }

        public BOMDefinition NewBOM(Enum id)
        {
            // Linear search: the first definition whose Id matches is returned, so duplicate ids
            // resolve to the earlier entry in the configuration.
            foreach(var bom in _configuration.BOMDefinitions)
            {
                if(bom.Id.EqualsToOther(id))
                {
                    return bom;
                }
            }
            throw new ArgumentException("No BOMDefinition with provided id found.");
        }

        public void Create(BOMDefinition bomDefinition, Document doc, string name)
        {
            // No schedule is created when the collector finds no cable tray types; the user gets a
            // warning instead.
            var cableTrayTypes = _collectorService.CollectBrarorenCableTrayTypes(doc);

            if (!cableTrayTypes.Any() || cableTrayTypes == null)
            {
                MessageService messageService = new MessageService();
                messageService.Warning("In order to create BOM you have to first create at least one cable management run.");
                return;
            }

            // Creating the schedule modifies the document, so the caller must have an open Revit
            // transaction.
            var schedule = ViewSchedule.CreateSchedule(doc, bomDefinition.CategoryId);
            var definition = schedule.Definition;

            schedule.Name = name;

            /* Fields */
            _fields.Clear();
            // _fields is cleared first, so later lookups see only this schedule's fields. Columns
            // come out in the order of bomDefinition.Fields.
            AddFields(bomDefinition, doc, definition);
            if (bomDefinition.CountField != null)
            {
                // The count column is added after all parameter fields, so it becomes the last
                // column. It is chosen by field type Count rather than by a parameter match.
                var countScheduleField = definition.GetSchedulableFields().FirstOrDefault(f => f.FieldType == ScheduleFieldType.Count);
                AddField(definition, countScheduleField, bomDefinition.CountField);
            }

            // Sortings and filters must come after the fields because both resolve their parameter
            // to a field already recorded in _fields.
            ApplyBOMParameters(bomDefinition, definition, schedule, doc);
            if (bomDefinition.SortingsGroupings.Any())
            {
                ApplySortings(bomDefinition, definition, doc);
            }

            if (bomDefinition.Filters != null && bomDefinition.Filters.Any())
            {
                ApplyFilters(bomDefinition, definition, doc);
            }

            if (bomDefinition.TitleStyle != null)
            {
                // The title cell is row 0, column 0 of the header section, so the title style is
                // written there.
                SetTitleOrHeaderStyle(bomDefinition.TitleStyle, 0, schedule.GetTableData().GetSectionData(SectionType.Header));
            }
        }

        private void ApplyBOMParameters(BOMDefinition bomDefinition, ScheduleDefinition scheduleDefinition, ViewSchedule schedule, Document doc)
        {
            scheduleDefinition.IsItemized = bomDefinition.IsItemized;
            scheduleDefinition.ShowGrandTotal = bomDefinition.ShowGrandTotal;
            scheduleDefinition.ShowGridLines = bomDefinition.ShowGridLines;
            scheduleDefinition.ShowHeaders = bomDefinition.ShowHeaders;
            scheduleDefinition.ShowTitle = bomDefinition.ShowTitle;
            
            // Grand total count and title are set only when the grand total is shown; otherwise
            // the schedule keeps its current values.
            if (scheduleDefinition.ShowGrandTotal)
            {
                scheduleDefinition.ShowGrandTotalCount = bomDefinition.ShowGrandTotalCount;
                scheduleDefinition.ShowGrandTotalTitle = bomDefinition.ShowGrandTotalTitle;
            
                // A blank or whitespace title leaves the schedule's current grand total title in
                // place.
                if (scheduleDefinition.ShowGrandTotalTitle && !string.IsNullOrWhiteSpace(bomDefinition.GrandTotalTitle))
                {
                    scheduleDefinition.GrandTotalTitle = bomDefinition.GrandTotalTitle;
                }
            }
            
            // Striped rows belong to the schedule view, not its definition, so this is set on
            // schedule.
            schedule.HasStripedRows = bomDefinition.HasStripedRows;
        }

        private void ApplyFilters(BOMDefinition bomDefinition, ScheduleDefinition scheduleDefinition, Document doc)
        {
            foreach (var filter in bomDefinition.Filters)
            {
                ScheduleField field = GetAssociatedScheduleField(filter.Parameter, doc);

                // Filters whose parameter has no added field are left out without an error.
                if (field != null)
                {
                    ScheduleFilter scheduleFilter = null;
                    // The value type picks the ScheduleFilter constructor: Null uses the form with
                    // no compared value, the others pass the matching typed value. Any other value
                    // type leaves scheduleFilter null and the filter is dropped.
                    switch (filter.FilterValueType)
                    {
                        case ScheduleFilterValueType.Null:
                            scheduleFilter = new ScheduleFilter(field.FieldId, filter.Type);
                            break;
                        case ScheduleFilterValueType.Double:
                            scheduleFilter = new ScheduleFilter(field.FieldId, filter.Type, filter.ValueDouble);
                            break;
                        case ScheduleFilterValueType.String:
                            scheduleFilter = new ScheduleFilter(field.FieldId, filter.Type, filter.ValueString);
                            break;
                        case ScheduleFilterValueType.Integer:
                            scheduleFilter = new ScheduleFilter(field.FieldId, filter.Type, filter.ValueInteger);
                            break;
                        case ScheduleFilterValueType.ElementId:
                            scheduleFilter = new ScheduleFilter(field.FieldId, filter.Type, filter.ValueElementId);
                            break;
                    }
                    if (scheduleFilter != null)
                    {
                        scheduleDefinition.AddFilter(scheduleFilter);
                    }
                }
            }
        }

        private void ApplySortings(BOMDefinition bomDefinition, ScheduleDefinition definition, Document doc)
        {
            foreach (var sorting in bomDefinition.SortingsGroupings)
            {
                ScheduleField field = GetAssociatedScheduleField(sorting.Parameter, doc);

                // Unlike filters, a sorting whose parameter has no added field stops the build
                // with an exception, after the schedule and its fields already exist.
                if (field == null)
                {
                    throw new ArgumentException("Can't obtain sorting field for parameter Parameter.");
                }

                var scheduleSortGroupField = new ScheduleSortGroupField(field.FieldId, sorting.SortOrder);
                scheduleSortGroupField.ShowFooter = sorting.ShowFooter;
                scheduleSortGroupField.ShowHeader = sorting.ShowHeader;
                scheduleSortGroupField.ShowBlankLine = sorting.ShowBlankLine;

                // Footer count and title are set only when the footer is shown.
                if (scheduleSortGroupField.ShowFooter)
                {
                    scheduleSortGroupField.ShowFooterCount = sorting.ShowFooterCount;
                    scheduleSortGroupField.ShowFooterTitle = sorting.ShowFooterTitle;
                }

                // Sort/group fields are added in list order, so the first entry is the primary
                // sort.
                definition.AddSortGroupField(scheduleSortGroupField);
            }
        }

        /// <summary>
        /// Built-in parameters match on ParameterId; shared parameters match on the GUID of the
        /// SharedParameterElement behind each field. The first match wins; any other enum type, or
        /// no match, returns null.
        /// </summary>
        private ScheduleField GetAssociatedScheduleField(Enum parameter, Document doc)
        {
            if (parameter is BuiltInParameter p)
            {
                return _fields.FirstOrDefault(f => f.ParameterId == new ElementId(p));
            }
            else if (parameter is TEnumSharedParameters sp)
            {
                var guid = _sharedParametersFactory.GetParameter(sp, "EN")?.Guid;
                foreach (var field in _fields)
                {
                    var sharedParameterElement = GetSharedParameterElement(field.GetSchedulableField(), doc);
                    if (guid == sharedParameterElement?.GuidValue)
                    {
                        return field;
                    }
                }
            }
            return null;
        }

        private void AddFields(BOMDefinition bomDefinition, Document doc, ScheduleDefinition scheduleDefinition)
        {
            // First, we find fields and add those from BOMDefinitions
            foreach (var field in bomDefinition.Fields)
            {
                var parameter = field.Parameter;
                // Every schedulable field is tested against each BOM field, so if several
                // schedulable fields match the same parameter, each is added as its own column; a
                // BOM field with no match adds nothing.
                foreach (var schedulableField in scheduleDefinition.GetSchedulableFields())
                {
                    if (parameter is BuiltInParameter p)
                    {
                        if (IsFieldValid(schedulableField) && schedulableField.ParameterId == new ElementId(p))
                        {
                            AddField(scheduleDefinition, schedulableField, field);
                        }
                    }
                    else if (parameter is TEnumSharedParameters sp)
                    {
                        // Fields whose parameter is not a SharedParameterElement are skipped
                        // before the GUID is fetched.
                        var sharedParameterElement = GetSharedParameterElement(schedulableField, doc);
                        if (sharedParameterElement != null)
                        {
                            var guid = _sharedParametersFactory.GetParameter(sp, "EN").Guid;
                            if (guid == sharedParameterElement.GuidValue)
                            {
                                AddField(scheduleDefinition, schedulableField, field);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one schedulable field as a column and records it in _fields. The formatting and
        /// style arguments are applied after bomField's own, so they win on any setting both
        /// define.
        /// </summary>
        private void AddField(ScheduleDefinition scheduleDefinition, SchedulableField field, BOMField bomField = null, BOMFieldFormatting formatting = null, BOMStyle style = null)
        {
            ScheduleField scheduleField = scheduleDefinition.AddField(field);
            if (bomField?.ColumnHeadingOverride != null)
            {
                scheduleField.ColumnHeading = bomField.ColumnHeadingOverride;
            }

            if(bomField != null || formatting != null)
            {
                ApplyFormatting(scheduleField, bomField, formatting);
            }
            if(bomField != null || style != null)
            {
                ApplyStyling(scheduleField, bomField, style);
            }
            // Recording the field here is what lets GetAssociatedScheduleField find it for sorting
            // and filtering.
            _fields.Add(scheduleField);
        }

        private void ApplyStyling(ScheduleField scheduleField, BOMField bomField, BOMStyle style)
        {
            if (bomField != null && bomField.Style != null)
            {
                StyleCell(scheduleField, bomField.Style);
            }
            if (style != null)
            {
                StyleCell(scheduleField,style);
            }
        }
        /// <summary>
        /// Body style goes on the whole column through SetStyle; header style is written to row 0
        /// of the body section at the field's FieldIndex.
        /// </summary>
        private void StyleCell(ScheduleField scheduleField, BOMStyle style)
        {
            if (style.BodyStyle != null)
            {
                // The override options are set on the cell style first so only the chosen
                // properties override the defaults.
                style.BodyStyle.CellStyle.SetCellStyleOverrideOptions(style.BodyStyle.CellStyleOverrideOptions);
                scheduleField.SetStyle(style.BodyStyle.CellStyle);
            }
            if (style.HeaderStyle != null)
            {
                var tableData = scheduleField.Schedule.GetTableData();
                var fieldIndex = scheduleField.FieldIndex;
                var sectionData = tableData.GetSectionData(SectionType.Body);

                SetTitleOrHeaderStyle(style.HeaderStyle, fieldIndex, sectionData);
            }
        }

        /// <summary>
        /// Shared by title and column-heading styling: both write row 0 of the given section at
        /// column fieldIndex.
        /// </summary>
        private void SetTitleOrHeaderStyle(BOMCellStyle style, int fieldIndex, TableSectionData sectionData)
        {
            style.CellStyle.SetCellStyleOverrideOptions(style.CellStyleOverrideOptions);
            sectionData.SetCellStyle(0, fieldIndex, style.CellStyle);
        }

        private void ApplyFormatting(ScheduleField scheduleField, BOMField bomField, BOMFieldFormatting formatting)
        {
            if (bomField != null && bomField.Formatting != null)
            {
                FormatField(scheduleField, bomField.Formatting);
            }
            if (formatting != null)
            {
                FormatField(scheduleField, formatting);
            }
        }
        private void FormatField(ScheduleField scheduleField,BOMFieldFormatting formatting)
        {
            // All five settings are copied, so a second formatting replaces every value set by the
            // first.
            scheduleField.GridColumnWidth = formatting.GridColumnWidth;
            scheduleField.HeadingOrientation = formatting.HeadingOrientation;
            scheduleField.HorizontalAlignment = formatting.HorizontalAlignment;
            scheduleField.IsHidden = formatting.IsHidden;
            scheduleField.SheetColumnWidth = formatting.SheetColumnWidth;
        }

        private SharedParameterElement GetSharedParameterElement(SchedulableField field, Document doc)
        {
            if (!IsFieldValid(field))
            {
                return null;
            }
            // The as-cast returns null when the id does not point to a SharedParameterElement, for
            // example a built-in parameter id.
            return doc.GetElement(field.ParameterId) as SharedParameterElement;
        }

        private bool IsFieldValid(SchedulableField field)
        {
            if (field.ParameterId == null)
            {
                return false;
            }
            if (field.ParameterId == ElementId.InvalidElementId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends " 1", " 2", … until the name is free among schedules. Example: if "ValmeLia - X"
        /// and "ValmeLia - X 1" exist, this returns "ValmeLia - X 2". Other view types are not
        /// checked.
        /// </summary>
        public string CreateName(BOMDefinition bomDefinition, Document doc)
        {
            var schedules = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Schedules)
                .WhereElementIsNotElementType()
                .ToElements()
                .Cast<ViewSchedule>();

            // The base name uses the description of the definition's id; an id described as
            // "Cables" gives "ValmeLia - Cables".
            var customName = $"ValmeLia - {bomDefinition.Id.GetDescription()}";
            var name = customName;

            if (schedules.Any())
            {
                var scheduleNames = schedules.Select(s => s.Name);
                if (scheduleNames.Contains(name))
                {
                    var index = 1;
                    // Each candidate is built from the base name, so gaps are reused: with
                    // "ValmeLia - X" and "ValmeLia - X 2" present, "ValmeLia - X 1" is returned.
                    while (scheduleNames.Contains(name))
                    {
                        name = $"{customName} {index}";
                        index++;
                    }
                }
            }
            return name;
        }
    }
}
