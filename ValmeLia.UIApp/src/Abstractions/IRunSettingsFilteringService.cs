/*
 * Keeps the list of run-settings filters, each pairing a property with a string value; filters are
 * added, removed one at a time, or cleared with optional excluded properties and a country
 * override.
 */
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Models;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IRunSettingsFilteringService
    {
        List<RunSettingsFilter> Filters { get; }

        void AddFilter(RunSettingsProperty property, string filterValue);

        void Clear(IEnumerable<RunSettingsProperty> propertiesToExclude = null, Country countryFilterOverride = null);

        void RemoveFilter(RunSettingsProperty property, bool applyFilters = false);
    }
}
