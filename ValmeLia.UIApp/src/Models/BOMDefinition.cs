/*
 * Builds a schedule description step by step. The constructor fixes the id and category, then the
 * Add and Set methods append columns, filters and sorting/grouping rules, or replace the count
 * field and the title style. The lists are exposed only as sequences, so callers add through these
 * methods and the order of adding is kept. The display flags without setters keep their initial
 * values, so each definition shows grid lines, headers and title but no grand total.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Models
{
    /// <summary>
    /// Describes one schedule: its category, columns, count column, filters, sorting/grouping and
    /// styles. BOMService turns it into a ViewSchedule.
    /// </summary>
    public class BOMDefinition
    {
        /// <summary>
        /// Appended to and never cleared, so each call adds more, duplicates included.
        /// </summary>
        private readonly List<BOMField> _fields = new List<BOMField>();
        private readonly List<BOMFilter> _filters = new List<BOMFilter>();
        private readonly List<BOMSortingGrouping> _sortingsGroupings = new List<BOMSortingGrouping>();

        public Enum Id { get; }
        public ElementId CategoryId { get; }
        public IEnumerable<BOMField> Fields => _fields;
        /// <summary>
        /// Stays null until AddCount is called; a later call replaces it.
        /// </summary>
        public BOMField CountField { get; private set; }
        public IEnumerable<BOMFilter> Filters => _filters;
        public IEnumerable<BOMSortingGrouping> SortingsGroupings => _sortingsGroupings;
        public BOMCellStyle TitleStyle { get; private set; }
        /// <summary>
        /// Settable and true by default, unlike the get-only flags below.
        /// </summary>
        public bool IsItemized { get; set; } = true;
        public bool HasStripedRows { get; set; }
        public bool ShowGrandTotal { get; }
        public bool ShowGridLines { get; } = true;
        public bool ShowHeaders { get; } = true;
        public bool ShowTitle { get; } = true;
        public bool ShowGrandTotalCount { get; }
        public bool ShowGrandTotalTitle { get; }
        public string GrandTotalTitle { get; }

        public BOMDefinition(Enum id, ElementId categoryId)
        {
            Id = id;
            CategoryId = categoryId;
        }

        /// <summary>
        /// Fields become columns in the order they are added.
        /// </summary>
        public void AddFields(params BOMField[] fields)
        {
            // An empty call adds nothing; passing a null array makes AddRange throw.
            _fields.AddRange(fields);
        }

        /// <summary>
        /// Adds the schedule's Count column; a null heading keeps Revit's own.
        /// </summary>
        public void AddCount(string heading, BOMFieldFormatting formatting, BOMStyle style)
        {
            // The count column is built with a null parameter, so it carries no parameter of its
            // own.
            CountField = new BOMField(null, heading, formatting, style);
        }

        public void SetTitleHeaderStyle(BOMCellStyle style)
        {
            // Replaces any earlier style; null clears it.
            TitleStyle = style;
        }

        public void AddSortingGrouping(BOMSortingGrouping sortingGrouping)
        {
            _sortingsGroupings.Add(sortingGrouping);
        }

        public void AddFilters(IEnumerable<BOMFilter> filters)
        {
            // The sequence is read once here; a null argument throws.
            _filters.AddRange(filters);
        }
    }
}
