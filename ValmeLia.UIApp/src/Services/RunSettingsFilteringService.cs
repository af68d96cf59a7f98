/*
 * Holds at most one property/value filter per run-settings property and rebuilds the data
 * provider's FilteredTypes from AllTypes after changes. A type passes only if it meets every
 * filter. A Country filter passes when the type sells in a country with that name. Other filters
 * find a property by reflection, using the enum's description as the property name, and compare
 * its value as a string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;

namespace ValmeLia.UIApp.Services
{
    public class RunSettingsFilteringService : IRunSettingsFilteringService
    {
        private IRunSettingsDataProviderService _dataProviderService;

        /// <summary>
        /// Exposes the live list, but Clear swaps in a new instance, so a reference held from
        /// before a Clear goes stale.
        /// </summary>
        public List<RunSettingsFilter> Filters => _filters;

        private List<RunSettingsFilter> _filters = new();

        public RunSettingsFilteringService(IRunSettingsDataProviderService dataProviderService)
        {
            _dataProviderService = dataProviderService;
        }

        /// <summary>
        /// Any earlier filter on the same property is replaced. RemoveFilter is called without
        /// applying, so the list is recomputed only once, below.
        /// </summary>
        public void AddFilter(RunSettingsProperty property, string filterValue)
        {
            RemoveFilter(property);
            var filter = new RunSettingsFilter(property, filterValue);

            _filters.Add(filter);

            ApplyFilters();
        }

        /// <summary>
        /// By default FilteredTypes is left unchanged until the next apply.
        /// </summary>
        public void RemoveFilter(RunSettingsProperty property, bool applyFilters = false)
        {
            if (!_filters.Any())
                return;

            var existingFilter = _filters.FirstOrDefault(f => f.Property == property);
            if (existingFilter != null)
            {
                _filters.Remove(existingFilter);
                if (applyFilters)
                {
                    ApplyFilters();
                }
            }
        }

        /// <summary>
        /// Despite the parameter name, properties listed in propertiesToExclude are the ones kept,
        /// and the country filter is always kept or replaced. For example, filters Material, Height
        /// and Country with Clear([Height]) leave Height and Country. With no arguments only
        /// Country remains.
        /// </summary>
        public void Clear(IEnumerable<RunSettingsProperty> propertiesToExclude = null, Country countryFilterOverride = null)
        {
            List<RunSettingsFilter> filtersToRetain = new();

            if (propertiesToExclude != null)
            {
                foreach (var item in _filters)
                {
                    // Country is skipped here because it is handled separately below, so it is
                    // never added twice.
                    if (item.Property != RunSettingsProperty.Country && propertiesToExclude.Contains(item.Property))
                    {
                        filtersToRetain.Add(item);
                    }
                }
            }

            RunSettingsFilter countryFilter;
            if (countryFilterOverride == null)
            {
                // Captured before the list is cleared, so the existing country filter survives the
                // reset.
                countryFilter = _filters.FirstOrDefault(f => f.Property == RunSettingsProperty.Country);
            }
            else
            {
                countryFilter = new RunSettingsFilter(RunSettingsProperty.Country, countryFilterOverride.Name);
            }

            _filters.Clear();
            _filters = filtersToRetain;

            // filtersToRetain is now the same list as _filters, so adding here after the swap
            // still takes effect.
            if (countryFilter != null)
                filtersToRetain.Add(countryFilter);

            ApplyFilters();
        }

        private void ApplyFilters()
        {
            List<TypeDefinition> filteredTypes = new();

            // With no filters, FilteredTypes is reset to AllTypes.
            if (!_filters.Any())
            {
                // A copy is passed so that UpdateFilteredTypes clearing the old list, or later
                // edits to FilteredTypes, never touch AllTypes.
                _dataProviderService.UpdateFilteredTypes(_dataProviderService.AllTypes.ToList());
                return;
            }

            foreach (var type in _dataProviderService.AllTypes)
            {
                bool filtersPassed = true;
                // Filters combine with AND, and the first failing filter ends the check for this
                // type.
                foreach (var filter in _filters)
                {
                    if (filter.Property == RunSettingsProperty.Country)
                    {
                        // GetCountries supplies the fixed list, so a filter value passes only if
                        // it equals one of those names exactly.
                        var result = type.GetSellingCountries(_dataProviderService.GetCountries()).Any(c => c.Name == filter.Value);
                        if (result)
                            continue;
                        filtersPassed = false;
                        break;
                    }

                    // If no property has the description's name, the filter is skipped and the
                    // type passes it.
                    var prop = type.GetType().GetProperty(filter.Property.GetDescription());
                    // The comparison is by exact string, so a value "100" matches only a property
                    // whose ToString gives "100", not "100.0".
                    if (prop != null && prop.GetValue(type).ToString() != filter.Value)
                    {
                        filtersPassed = false;
                        break;
                    }
                }
                if (filtersPassed)
                    filteredTypes.Add(type);
            }

            _dataProviderService.UpdateFilteredTypes(filteredTypes);
        }
    }
}
