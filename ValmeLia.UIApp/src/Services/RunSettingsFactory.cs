/*
 * Turns the user's run-settings selection into a single TypeDefinition, and resets the filtered
 * type list back to its country-only state. Both paths work on the data provider's FilteredTypes,
 * which the filtering service rebuilds from AllTypes whenever its filters change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Models;
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.Core.Extensions;
using Autodesk.Revit.DB;

namespace ValmeLia.UIApp.Services
{
    public class RunSettingsFactory : IRunSettingsFactory
    {
        private readonly IRunSettingsDataProviderService _dataProviderService;

        private readonly IRunSettingsUIService _uiService;

        private readonly IRunSettingsFilteringService _filteringService;

        public RunSettingsFactory(IRunSettingsDataProviderService dataProviderService, IRunSettingsUIService uiService, IRunSettingsFilteringService filteringService)
        {
            _dataProviderService = dataProviderService;
            _uiService = uiService;
            _filteringService = filteringService;
        }

        public void ResetRunSettings(TypeDefinition type = null)
        {
            // This refill is replaced by the Clear below, because Clear ends in ApplyFilters. The
            // result is the country-filtered subset when a country filter exists, and every type
            // otherwise.
            _dataProviderService.FilteredTypes.Clear();
            _dataProviderService.FilteredTypes.AddRange(_dataProviderService.AllTypes);

            // Keeps only the Country filter and drops every other property filter.
            _filteringService.Clear(new List<RunSettingsProperty> { RunSettingsProperty.Country });

            _uiService.RunSettingsRefresh(type);
        }

        public TypeDefinition GetCurrentConfiguration()
        {
            var selection = _uiService.GetCurrentRunSelection();

            // An invalid selection yields null instead of an exception.
            if (selection.Status == RunSettingsStatus.Invalid)
            {
                return null;
            }

            // The query is lazy and runs again at each Count and at FirstOrDefault. It compares
            // Color but not MaterialId, unlike the key used to deduplicate types.
            var matches = _dataProviderService.FilteredTypes.Where(t =>
            {
                return t.Range == selection.Range &&
                       t.Material == selection.Material &&
                       t.Channels == selection.Channels &&
                       t.Height == selection.Height &&
                       t.Width == selection.Width &&
                       t.Color == selection.Color &&
                       t.CoverSize == selection.CoverSize;
            });

            // Exactly one match is required. For example, two types with identical values for all
            // seven fields make this throw with "returned 2".
            if (matches.Count() != 1)
            {
                throw new InvalidOperationException($"{nameof(GetCurrentConfiguration)} filtering returned {matches.Count()} of FamilyTypeDefinition instead of one.");
            }

            var currentConfiguration = matches.FirstOrDefault();
            // Sets the country on the shared instance held in AllTypes, so it persists across
            // calls. It is null when no country name matches.
            currentConfiguration.SelectedCountry = _dataProviderService.GetCountries().FirstOrDefault(c => c.Name == selection.Country);

            return currentConfiguration;
        }
    }
}
