// Stand-in for the Revit host (not Revit itself): schedules with their definition, fields, filters, sorting and cell styles.
namespace Autodesk.Revit.DB
{
    public class TableView : View
    {
        private readonly TableData _tableData = new TableData();
        internal TableView(Document document, ViewType viewType) : base(document, viewType) { }
        public TableData GetTableData() => _tableData;
    }

    public class ViewSchedule : TableView
    {
        private ViewSchedule(Document document, ElementId categoryId) : base(document, ViewType.Schedule)
        {
            Category = document.GetCategory(BuiltInCategory.OST_Schedules);
            Definition = new ScheduleDefinition(this, categoryId);
        }

        public ScheduleDefinition Definition { get; }
        public bool HasStripedRows { get; set; }

        internal override bool NameTaken(string name) => Document.Elements.OfType<ViewSchedule>().Any(v => v != this && v.Name == name);

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            // No check that the category can be scheduled, which Revit rejects with an exception;
            // the default name is also "Schedule n" here, while Revit derives it from the
            // category.
            var schedule = new ViewSchedule(document, categoryId);
            var n = document.Elements.OfType<ViewSchedule>().Count() + 1;
            schedule.InitName($"Schedule {n}");
            while (document.Elements.OfType<View>().Any(v => v.Name == schedule.Name))
                schedule.InitName($"Schedule {++n}");
            return document.AddElement(schedule);
        }
    }

    public class ScheduleDefinition
    {
        internal readonly List<ScheduleField> Fields = new List<ScheduleField>();
        internal readonly List<ScheduleFilter> Filters = new List<ScheduleFilter>();
        internal readonly List<ScheduleSortGroupField> SortGroupFields = new List<ScheduleSortGroupField>();
        private int _nextFieldId;

        internal ScheduleDefinition(ViewSchedule schedule, ElementId categoryId)
        {
            Schedule = schedule;
            CategoryId = categoryId;
        }

        internal ViewSchedule Schedule { get; }
        public ElementId CategoryId { get; }
        public bool IsItemized { get; set; } = true;
        public bool ShowGrandTotal { get; set; }
        public bool ShowGrandTotalCount { get; set; }
        public bool ShowGrandTotalTitle { get; set; }
        public string GrandTotalTitle { get; set; } = "Grand total";
        public bool ShowGridLines { get; set; } = true;
        public bool ShowHeaders { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public int GetFieldCount() => Fields.Count;
        public ScheduleField GetField(int index) => Fields[index];
        public int GetFilterCount() => Filters.Count;
        public ScheduleFilter GetFilter(int index) => Filters[index];
        public int GetSortGroupFieldCount() => SortGroupFields.Count;
        public ScheduleSortGroupField GetSortGroupField(int index) => SortGroupFields[index];

        // Built-in fields, one Count field and the shared parameters of the loaded families.
        public IList<SchedulableField> GetSchedulableFields()
        {
            var doc = Schedule.Document;
            // Revit returns every schedulable parameter of the category, built-in and shared; this
            // stub offers only these four entries plus the shared parameters of loaded families of
            // the category found below, so a field that Revit would list can be missing here.
            var fields = new List<SchedulableField>
            {
                new SchedulableField(ScheduleFieldType.ElementType, new ElementId(BuiltInParameter.ALL_MODEL_MANUFACTURER)),
                new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.GENERIC_LEVEL_PARAM)),
                new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.INSTANCE_ELEVATION_PARAM)),
                new SchedulableField(ScheduleFieldType.Count, ElementId.InvalidElementId)
            };
            foreach (var family in doc.Elements.OfType<Family>().Where(f => f.Category?.Id == CategoryId))
                foreach (var (p, type) in family.File.InstanceParameters.Select(p => (p, ScheduleFieldType.Instance))
                             .Concat(family.File.TypeParameters.Select(p => (p, ScheduleFieldType.ElementType))))
                {
                    var element = doc.Elements.OfType<SharedParameterElement>().FirstOrDefault(s => p.IsShared && s.GuidValue == p.Guid);
                    if (element != null && !fields.Any(f => f.ParameterId == element.Id))
                        fields.Add(new SchedulableField(type, element.Id));
                }
            return fields;
        }

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            Schedule.Document.Modify(Schedule, () => Fields.RemoveAt(Fields.Count - 1));
            var field = new ScheduleField(this, new ScheduleFieldId(_nextFieldId++), schedulableField) { FieldIndex = Fields.Count };
            Fields.Add(field);
            return field;
        }

        public void AddFilter(ScheduleFilter filter)
        {
            if (!Fields.Any(f => f.FieldId.IntegerValue == filter.FieldId.IntegerValue))
                throw new Exceptions.ArgumentException("The filter's field is not in the schedule.");
            Schedule.Document.Modify(Schedule, () => Filters.Remove(filter));
            Filters.Add(filter);
        }

        public void AddSortGroupField(ScheduleSortGroupField sortGroupField)
        {
            if (!Fields.Any(f => f.FieldId.IntegerValue == sortGroupField.FieldId.IntegerValue))
                throw new Exceptions.ArgumentException("The sort field is not in the schedule.");
            Schedule.Document.Modify(Schedule, () => SortGroupFields.Remove(sortGroupField));
            SortGroupFields.Add(sortGroupField);
        }
    }

    public class SchedulableField
    {
        internal SchedulableField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            FieldType = fieldType;
            ParameterId = parameterId;
        }

        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
    }

    public class ScheduleFieldId
    {
        internal ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
    }

    public class ScheduleField
    {
        private readonly SchedulableField _schedulableField;

        internal ScheduleField(ScheduleDefinition definition, ScheduleFieldId fieldId, SchedulableField schedulableField)
        {
            Schedule = definition.Schedule;
            FieldId = fieldId;
            _schedulableField = schedulableField;
        }

        public ViewSchedule Schedule { get; }
        public ScheduleFieldId FieldId { get; }
        public int FieldIndex { get; internal set; }
        public ElementId ParameterId => _schedulableField.ParameterId;
        public ScheduleFieldType FieldType => _schedulableField.FieldType;
        /// <summary>
        /// Starts as null here; Revit fills the heading with the parameter's name when the field is
        /// added.
        /// </summary>
        public string ColumnHeading { get; set; }
        public double GridColumnWidth { get; set; }
        public double SheetColumnWidth { get; set; }
        public ScheduleHeadingOrientation HeadingOrientation { get; set; }
        public ScheduleHorizontalAlignment HorizontalAlignment { get; set; }
        public bool IsHidden { get; set; }
        public TableCellStyle Style { get; private set; }
        public SchedulableField GetSchedulableField() => _schedulableField;
        public void SetStyle(TableCellStyle style) => Style = style;
    }

    public class ScheduleFilter
    {
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType)
        {
            FieldId = fieldId;
            FilterType = filterType;
        }

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) { Value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType) { Value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) { Value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType) { Value = value; }

        public ScheduleFieldId FieldId { get; }
        public ScheduleFilterType FilterType { get; }
        internal object Value { get; }
        public string GetStringValue() => Value as string;
    }

    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder)
        {
            FieldId = fieldId;
            SortOrder = sortOrder;
        }

        public ScheduleFieldId FieldId { get; }
        public ScheduleSortOrder SortOrder { get; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowFooterCount { get; set; }
        public bool ShowFooterTitle { get; set; }
        public bool ShowBlankLine { get; set; }
    }

    public class TableData
    {
        private readonly Dictionary<SectionType, TableSectionData> _sections = new Dictionary<SectionType, TableSectionData>();

        public TableSectionData GetSectionData(SectionType sectionType) =>
            _sections.TryGetValue(sectionType, out var s) ? s : _sections[sectionType] = new TableSectionData();
    }

    public class TableSectionData
    {
        private readonly Dictionary<(int, int), TableCellStyle> _styles = new Dictionary<(int, int), TableCellStyle>();
        /// <summary>
        /// Any row and column are accepted and stored by position, with no range check against the
        /// section's size, unlike Revit, which rejects cells outside the section.
        /// </summary>
        public void SetCellStyle(int row, int column, TableCellStyle style) => _styles[(row, column)] = style;
        /// <summary>
        /// A cell that was never set gives a fresh default style instead of the style Revit would
        /// report for it.
        /// </summary>
        public TableCellStyle GetTableCellStyle(int row, int column) => _styles.TryGetValue((row, column), out var s) ? s : new TableCellStyle();
    }

    public class TableCellStyle
    {
        public Color BackgroundColor { get; set; }
        public VerticalAlignmentStyle FontVerticalAlignment { get; set; }
        public bool IsFontBold { get; set; }
        internal TableCellStyleOverrideOptions OverrideOptions { get; private set; }
        public void SetCellStyleOverrideOptions(TableCellStyleOverrideOptions options) => OverrideOptions = options;
    }

    public class TableCellStyleOverrideOptions
    {
        public bool BackgroundColor { get; set; }
        public bool Bold { get; set; }
        public bool VerticalAlignment { get; set; }
    }
}
