/*
 * Checks how catalogue data is loaded and filtered. The shipped BRX range gives eight families and
 * five types. Types repeated by another range, or differing only in colour, are kept once. A range
 * without a straight family stops loading. Type names and columns map to TypeDefinition
 * properties, and filters narrow the types while usually keeping the country. Tests that need
 * their own Families folder copy the core assembly to a temp folder and build the data provider on
 * that copy.
 */
using System.Reflection;
using ValmeLia.Core.Models;
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Services;
using ValmeLia.UIApp.Abstractions;
using ValmeLia.UIApp.Services;
using Xunit;

namespace ValmeLia.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// The shipped range folder beside the test assembly.
        /// </summary>
        private static readonly string ShippedRange = Path.Combine(Path.GetDirectoryName(typeof(CatalogueTests).Assembly.Location), "Families", "BRX");

        [Fact]
        public void Startup_loads_the_shipped_range_with_its_families_and_catalogue_types()
        {
            var host = AddInHost.Start();
            var data = host.Resolve<IRunSettingsDataProviderService>();

            // Ranges is read through the concrete service.
            var range = Assert.Single(((RunSettingsDataProviderService)data).Ranges);
            Assert.Equal("BRX", range.Name);
            Assert.Equal(8, range.Families.Count);
            Assert.Equal(new[] { FittingType.Straight, FittingType.HorizontalBend, FittingType.InsideVerticalBend, FittingType.OutsideVerticalBend, FittingType.Tee, FittingType.Union, FittingType.End, FittingType.Transition }.OrderBy(t => t),
                range.Families.Select(f => f.Type).OrderBy(t => t));
            var straight = range.Families.Single(f => f.Type == FittingType.Straight);
            Assert.Equal(5, data.AllTypes.Count);
            // AllTypes matches the straight family's type list, and with no filters the filtered
            // list matches it too.
            Assert.Equal(data.AllTypes, straight.TypeDefinitions);
            Assert.Equal(data.AllTypes, data.FilteredTypes);
            var type = data.AllTypes.Single(t => t.ShortCode == "BRX-A2");
            Assert.Equal(("BRX", "Tray", "Aluminium", 100, 200, "Grey", 1, (int?)200, "MAT-1004"),
                (type.Range, type.Category, type.Material, type.Height, type.Width, type.Color, type.Channels, type.CoverSize, type.MaterialId));
            // Every shipped type has a cover size equal to its width.
            Assert.All(data.AllTypes, t => Assert.Equal(t.Width, t.CoverSize));
            Assert.Same(range, data.TypeGetRange(type));
            // Sorted before comparing, so the load order does not matter.
            Assert.Equal(new[] { "AT", "BE", "CH", "DE", "ES", "FR", "IT", "NL", "PL", "PT", "SE", "UK" }, data.GetCountriesAvailableInData().Select(c => c.Code).OrderBy(c => c));
        }

        [Fact]
        public void Types_differing_only_in_colour_or_repeated_by_another_range_are_kept_once()
        {
            var families = Path.Combine(CopyCoreAssembly(out var assembly), "Families");
            // Two folders with the same files. Both still load as ranges named "BRX".
            foreach (var rangeFolder in new[] { "BRX", "BRX.V2" })
            {
                Directory.CreateDirectory(Path.Combine(families, rangeFolder));
                foreach (var file in Directory.GetFiles(ShippedRange))
                    File.Copy(file, Path.Combine(families, rangeFolder, Path.GetFileName(file)));
            }
            // The leading newline starts a new row even if the file has no final newline. The row
            // has a new short code, yet 597 shows it is dropped within its own range.
            File.AppendAllText(Path.Combine(families, "BRX.V2", "BRX_straight.txt"), "\nBRX_Tray_Steel_60_100_White_1_100;BRX-S1W;MAT-1000;SE\n");

            // Built directly on the copied assembly, so it reads the temp Families folder.
            var data = new RunSettingsDataProviderService(assembly, new TypeCatalogueService());
            data.InitializeAndLoadRunSettingsData();

            Assert.Equal(new[] { "BRX", "BRX" }, data.Ranges.Select(r => r.Name));
            Assert.All(data.Ranges, r => Assert.Equal(5, r.Families.Single(f => f.Type == FittingType.Straight).TypeDefinitions.Count));
            Assert.Equal(5, data.AllTypes.Count);
            Assert.Equal(5, data.AllTypes.Select(t => t.ShortCode).Distinct().Count());
            Assert.DoesNotContain(data.AllTypes, t => t.Color == "White");
            Assert.Equal(data.AllTypes, data.FilteredTypes);
        }

        [Fact]
        public void A_range_without_a_straight_family_stops_the_loading()
        {
            var range = Path.Combine(CopyCoreAssembly(out var assembly), "Families", "NOS");
            Directory.CreateDirectory(range);
            // The range holds only a tee family, renamed with the range's prefix.
            File.Copy(Path.Combine(ShippedRange, "BRX_tee.rfa"), Path.Combine(range, "NOS_tee.rfa"));
            var data = new RunSettingsDataProviderService(assembly, new TypeCatalogueService());

            var error = Assert.Throws<ArgumentNullException>(() => data.InitializeAndLoadRunSettingsData());

            Assert.Contains("Range: NOS is missing straight family definition", error.Message);
            // Nothing from the failed load remains in either list.
            Assert.Empty(data.AllTypes);
            Assert.Empty(data.FilteredTypes);
        }

        [Fact]
        public void Catalogue_rows_map_headers_to_properties_and_a_short_row_throws()
        {
            var path = Path.Combine(CopyCoreAssembly(out _), "catalogue.txt");
            // In the first column the type name splits on "_" into range, category, material,
            // height, width, colour, channels and optional cover size.
            // R1_Cat_Steel_60_100_White_2_50 gives height 60, width 100, 2 channels and cover 50.
            // The row with seven parts gets a null cover size. The blank line is skipped, and the
            // last row has only two columns.
            File.WriteAllLines(path, new[]
            {
                "Type;Short Code##OTHER##;Material-Id##OTHER##;Selling Countries##OTHER##;Color##OTHER##;Weight##OTHER##",
                "R1_Cat_Steel_60_100_White_2_50;SC-1;M-1;DE|SE;Red;12",
                "",
                "R2_Ladder_Alu_35_200_Grey_1;SC-2;M-2;AT;Grey;3",
                "R3_Cat_Steel_60_100_White_2;SC-3",
            });
            var catalogue = new TypeCatalogueService();

            // Take(2) stops before the short row. Only the full read below reaches it and throws,
            // so rows are read lazily.
            var types = catalogue.ReadRevitTypeCatalogueToObjects<TypeDefinition>(path).Take(2).ToList();

            Assert.Equal(2, types.Count);
            var first = types[0];
            Assert.Equal(("R1", "Cat", "Steel", 60, 100, 2, (int?)50), (first.Range, first.Category, first.Material, first.Height, first.Width, first.Channels, first.CoverSize));
            // Color comes from the Color column ("Red"), not from "White" in the type name.
            Assert.Equal(("SC-1", "M-1", "DE|SE", "Red"), (first.ShortCode, first.MaterialId, first.SellingCountries, first.Color));
            Assert.Equal(("R2", "Ladder", (int?)null, "M-2"), (types[1].Range, types[1].Category, types[1].CoverSize, types[1].MaterialId));
            Assert.Throws<IndexOutOfRangeException>(() => catalogue.ReadRevitTypeCatalogueToObjects<TypeDefinition>(path).ToList());
        }

        [Fact]
        public void Filters_narrow_the_types_by_property_and_country_and_clearing_keeps_the_country_or_restores_all()
        {
            var host = AddInHost.Start();
            var data = host.Resolve<IRunSettingsDataProviderService>();
            var filtering = host.Resolve<IRunSettingsFilteringService>();
            string[] Codes() => data.FilteredTypes.Select(t => t.ShortCode).OrderBy(c => c).ToArray();

            filtering.AddFilter(RunSettingsProperty.Material, "Steel");
            // With no country filter set, clearing restores all types.
            filtering.Clear();
            Assert.Equal(data.AllTypes, data.FilteredTypes);

            filtering.AddFilter(RunSettingsProperty.Country, "Germany");
            Assert.Equal(5, data.FilteredTypes.Count);
            filtering.AddFilter(RunSettingsProperty.Material, "Steel");
            filtering.AddFilter(RunSettingsProperty.Height, "60");
            Assert.Equal(new[] { "BRX-S1", "BRX-S2" }, Codes());
            // A second Height filter replaces the first rather than narrowing further: 100 gives
            // BRX-S3, which the 60 filter had excluded.
            filtering.AddFilter(RunSettingsProperty.Height, "100");
            Assert.Equal(new[] { "BRX-S3" }, Codes());

            // Choosing another country, as the country combo does.
            filtering.AddFilter(RunSettingsProperty.Country, "Sweden");
            // The array names the filters to keep. The Sweden filter stays, leaving BRX-S2 and
            // BRX-S3.
            filtering.Clear(new[] { RunSettingsProperty.Country });
            Assert.Equal(new[] { "BRX-S2", "BRX-S3" }, Codes());
            filtering.AddFilter(RunSettingsProperty.Width, "200");
            Assert.Equal(new[] { "BRX-S2" }, Codes());

            filtering.Clear();
            // Clear without arguments still keeps the country filter, so the Swedish types stay.
            Assert.Equal(new[] { "BRX-S2", "BRX-S3" }, Codes());
            Assert.Equal(RunSettingsProperty.Country, Assert.Single(filtering.Filters).Property);
            // The override replaces the kept country. The United Kingdom leaves only BRX-S3.
            filtering.Clear(countryFilterOverride: new Country("United Kingdom", "UK"));
            Assert.Equal(new[] { "BRX-S3" }, Codes());
        }

        // A copy of the core assembly in a new temp folder: the data provider reads the Families
        // folder beside the assembly it is given.
        private static string CopyCoreAssembly(out Assembly assembly)
        {
            // A new Guid-named folder on each call, so copies from earlier tests do not collide.
            var dir = Path.Combine(Path.GetTempPath(), "ValmeLiaTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var copy = Path.Combine(dir, "ValmeLia.Core.dll");
            File.Copy(typeof(TypeDefinition).Assembly.Location, copy);
            // LoadFile loads the copy as its own assembly, whose Location points into the temp
            // folder.
            assembly = Assembly.LoadFile(copy);
            return dir;
        }
    }
}
