/*
 * Holds one schedule filter condition: the parameter, the comparison type and a value tagged by
 * FilterValueType. Only the two constructors set a value, so only the Null and String kinds occur;
 * the other value properties keep their defaults.
 */
using System;
using Autodesk.Revit.DB;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// A schedule filter on a parameter; FilterValueType tells which Value property it compares
    /// with.
    /// </summary>
    public class BOMFilter
    {
        public Enum Parameter { get; }
        public ScheduleFilterType Type { get; }
        public ScheduleFilterValueType FilterValueType { get; }
        public double ValueDouble { get; }
        public string ValueString { get; }
        public int ValueInteger { get; }
        public ElementId ValueElementId { get; }

        public BOMFilter(Enum parameter, ScheduleFilterType type)
        {
            Parameter = parameter;
            Type = type;
            // Without a value the filter is tagged Null.
            FilterValueType = ScheduleFilterValueType.Null;
        }

        public BOMFilter(Enum parameter, ScheduleFilterType type, string value) : this(parameter, type)
        {
            // The chained constructor has set Null first; this overrides it.
            FilterValueType = ScheduleFilterValueType.String;
            ValueString = value;
        }
    }
}
