/*
 * Loads product ranges from subfolders of a "Families" folder beside the given assembly. Each
 * range holds family definitions built from its top-level .rfa files, and each straight family
 * also gets the types read from a matching .txt catalogue. AllTypes collects the deduplicated
 * straight-family types of every range, and FilteredTypes is the working subset that the filtering
 * service replaces through UpdateFilteredTypes. InitializeAndLoadRunSettingsData must run first;
 * until then every list is empty and TypeGetFamily and TypeGetRange return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ValmeLia.Core.Abstractions;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Utils;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Extensions;

namespace ValmeLia.UIApp.Services
{
    public class RunSettingsDataProviderService : IRunSettingsDataProviderService
    {
        /// <summary>
        /// Used only to find the folder that holds the Families directory.
        /// </summary>
        private readonly Assembly _assembly;

        private readonly ITypeCatalogueService _typeCatalogueService;

        /// <summary>
        /// Filled in load order by AddRange; TypeGetFamily and TypeGetRange search it in that
        /// order.
        /// </summary>
        public List<RangeDefinition> Ranges { get; } = new();
        /// <summary>
        /// Reassigned after each range is added, so a reference captured earlier may not reflect
        /// later ranges.
        /// </summary>
        public List<TypeDefinition> AllTypes { get; private set; } = new();
        public List<TypeDefinition> FilteredTypes { get; private set; } = new();

        public RunSettingsDataProviderService(
            Assembly assembly,
            ITypeCatalogueService typeCatalogueService)
        {
            _assembly = assembly;
            _typeCatalogueService = typeCatalogueService;
        }
        /// <summary>
        /// Builds a new twelve-entry list on every call. Country filters and the selected country
        /// are matched against these Name values.
        /// </summary>
        public List<Country> GetCountries()
        {
            return new List<Country>
            {
                new("Austria","AT"),
                new("Belgium","BE"),
                new("Switzerland","CH"),
                new("Germany","DE"),
                new("Spain","ES"),
                new("France","FR"),
                new("Italy","IT"),
                new("Netherlands","NL"),
                new("Poland","PL"),
                new("Portugal","PT"),
                new("Sweden","SE"),
                new("United Kingdom","UK"),
            };
        }

        /// <summary>
        /// Empty before loading; duplicates are removed by Country's own equality.
        /// </summary>
        public IEnumerable<Country> GetCountriesAvailableInData()
        {
            return AllTypes.SelectMany(t => t.GetSellingCountries(GetCountries())).Distinct();
        }

        public void InitializeAndLoadRunSettingsData()
        {
            var rangeDirectories = Directory.GetDirectories(Path.Combine(_assembly.GetAssemblyDirectory(), @"Families"));

            // An empty Families folder leaves every list empty, while a missing one makes
            // Directory.GetDirectories throw DirectoryNotFoundException.
            if (rangeDirectories.Count() == 0)
                return;

            foreach (var dir in rangeDirectories)
            {
                // The folder name becomes the range name; GetFileNameWithoutExtension also trims
                // after a dot, so a folder "Range.A" is named "Range".
                var range = new RangeDefinition(dir, Path.GetFileNameWithoutExtension(dir));

                var families = Directory.GetFiles(dir, "*.rfa", SearchOption.TopDirectoryOnly);
                foreach (var path in families)
                {
                    FamilyDefinition family;
                    if (IOUtils.IsPathValid(path))
                    {
                        var familyName = Path.GetFileNameWithoutExtension(path);
                        family = new FamilyDefinition(familyName, path, range.Path);
                        // Only straight families read a catalogue; other fitting types are added
                        // without one.
                        if (family.Type == FittingType.Straight)
                        {
                            // The catalogue is a .txt file with the family's base name in the same
                            // folder, e.g. "Straight.rfa" pairs with "Straight.txt".
                            var catalogPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".txt");
                            var typesFromCatalogue = _typeCatalogueService.ReadRevitTypeCatalogueToObjects<TypeDefinition>(catalogPath).ToList();

                            // Stamping the family path is what lets TypeGetFamily map a type back
                            // to its family later.
                            typesFromCatalogue.ForEach(t => t.StraightFamilyPath = family.Path);

                            var filteredTypes = FilterUniqueTypes(typesFromCatalogue);

                            family.TypeDefinitions = filteredTypes;
                        }
                        range.AddFamily(family);
                    }
                }
                // AddRange throws when a range has no straight family, which stops the load
                // partway and leaves earlier ranges already in Ranges and AllTypes.
                AddRange(range);
            }

            // FilteredTypes starts as an unfiltered copy of every loaded type.
            FilteredTypes.AddRange(AllTypes);
        }

        /// <summary>
        /// Finds the family whose Path equals the type's StraightFamilyPath, searching ranges in
        /// load order; returns null for a type that was not stamped during loading.
        /// </summary>
        public FamilyDefinition TypeGetFamily(TypeDefinition type)
        {
            foreach (var range in Ranges)
            {
                var family = range.Families.Where(f => f.Path == type.StraightFamilyPath).FirstOrDefault();
                if (family != null)
                {
                    return family;
                }
            }

            return null;
        }

        public RangeDefinition TypeGetRange(TypeDefinition type)
        {
            var family = TypeGetFamily(type);
            if (family == null)
                return null;

            // RangePath was set from range.Path when the family was built, so it leads back to the
            // owning range.
            return Ranges.Where(r => r.Path == family.RangePath).FirstOrDefault();
        }

        private void AddRange(RangeDefinition range)
        {
            Ranges.Add(range);
            // If a range holds several straight families, only the first in file order supplies
            // types.
            var straightFamily = range.Families.Where(f => f.Type == FittingType.Straight)
                .FirstOrDefault();

            if (straightFamily is null)
            {
                throw new ArgumentNullException("Range: " + range.Name + " is missing straight family definition");
            }

            AllTypes.AddRange(straightFamily.TypeDefinitions);
            // Deduplicating again after each merge means that, for equal keys across ranges, the
            // type from the earlier range wins.
            AllTypes = FilterUniqueTypes(AllTypes);
        }

        private List<TypeDefinition> FilterUniqueTypes(List<TypeDefinition> types)
        {
            // Keeps the first type for each key. Color and StraightFamilyPath are not part of the
            // key, so two types that differ only in Color collapse to whichever was read first.
            return types.DistinctBy(t => new
            {
                t.Range,
                t.Material,
                t.MaterialId,
                t.Channels,
                t.Height,
                t.Width,
                t.CoverSize
            }).ToList();
        }

        public void UpdateFilteredTypes(List<TypeDefinition> filteredTypes)
        {
            // The old list is cleared before the swap, so passing the current FilteredTypes
            // instance itself would empty it. ApplyFilters always passes a new list.
            FilteredTypes.Clear();
            FilteredTypes = filteredTypes;
        }
    }
}
