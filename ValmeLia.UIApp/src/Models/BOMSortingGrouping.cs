/*
 * Describes one sort level of a schedule. The order is fixed, while the header, blank line and
 * footer switches start false and are set by the caller after construction.
 */
using System;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// Sorts (ascending) and optionally groups schedule rows by a parameter.
    /// </summary>
    public class BOMSortingGrouping
    {
        public Enum Parameter { get; }
        /// <summary>
        /// Get-only with an initializer, so no instance can sort descending.
        /// </summary>
        public ScheduleSortOrder SortOrder { get; } = ScheduleSortOrder.Ascending;
        public bool ShowHeader { get; set; }
        public bool ShowBlankLine { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowFooterCount { get; set; }
        public bool ShowFooterTitle { get; set; }

        public BOMSortingGrouping(Enum parameter)
        {
            Parameter = parameter;
        }
    }
}
