/*
 * Supplies run-settings data: the full list of type definitions, a filtered subset replaced
 * through UpdateFilteredTypes, country lists, and lookups from a type to its family and range
 * definitions.
 */
using ValmeLia.Core.Models;
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IRunSettingsDataProviderService
    {
        List<TypeDefinition> AllTypes { get; }

        List<TypeDefinition> FilteredTypes { get; }

        List<Country> GetCountries();

        IEnumerable<Country> GetCountriesAvailableInData();

        void UpdateFilteredTypes(List<TypeDefinition> filteredTypes);

        void InitializeAndLoadRunSettingsData();

        FamilyDefinition TypeGetFamily(TypeDefinition type);

        RangeDefinition TypeGetRange(TypeDefinition type);
    }
}
