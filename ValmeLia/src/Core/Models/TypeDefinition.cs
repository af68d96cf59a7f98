/*
 * Models one fitting type as a set of dimensions and attributes. These are filled either by
 * assigning TypeName, which splits the name on underscores into Range, Category, Material, Height,
 * Width, Color, Channels and an optional CoverSize, or one value at a time through SetProperty.
 * GetProperty reads the same values back as strings, keyed by the same RunSettingsProperty.
 * GetSellingCountries filters a caller-supplied list by the codes in SellingCountries.
 * TypeNameGenerated rebuilds a name from the current values plus SelectedCountry. Equality and
 * hashing cover every value except StraightFamilyPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValmeLia.Core.Models.Enums;

namespace ValmeLia.Core.Models
{
    [Serializable]
    public class TypeDefinition
    {
        private string _typeName;
        public string StraightFamilyPath { get; set; }
        public string TypeName 
        { 
            get
            { 
                return _typeName; 
            }
            set
            {
                _typeName = value;
                // Setting TypeName overwrites Range through CoverSize at once, so values set
                // earlier through SetProperty are replaced. A null name makes the split throw
                // NullReferenceException.
                ParseTypeName();
            }
        }
        public string TypeNameGenerated
        {
            get
            {
                // Built on each read, so it follows later SetProperty changes rather than the text
                // held in TypeName.
                return GenerateTypeName();
            }
        }
        public string ShortCode { get; set; }
        public string MaterialId { get; set; }
        public string SellingCountries { get; set; }
        public Country SelectedCountry { get; set; }
        public string Range { get; set; }
        public string Category { get; set; }
        public string Material { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string Color { get; set; }
        public int Channels { get; set; }
        public int? CoverSize { get; set; }

        private void ParseTypeName()
        {
            // Example: "R1_Cat_Steel_60_100_White_2_50" gives Range R1, Category Cat, Material
            // Steel, Height 60, Width 100, Color White, Channels 2 and CoverSize 50. Fewer than
            // seven segments throws IndexOutOfRangeException, and a non-integer fourth, fifth,
            // seventh or eighth segment throws FormatException.
            var properties = _typeName.Split('_');
            Range = properties[0];
            Category = properties[1];
            Material = properties[2];
            Height = int.Parse(properties[3]);
            Width = int.Parse(properties[4]);
            Color = properties[5];
            Channels = int.Parse(properties[6]);
            // Without an eighth segment CoverSize becomes null. Segments after the eighth are
            // ignored.
            CoverSize = properties.Length >= 8 ? int.Parse(properties[7]) : null;
        }
        public IEnumerable<Country> GetSellingCountries(List<Country> allCountries)
        {
            // Because the method is an iterator, this exception is raised when enumeration starts,
            // not when the method is called.
            if (string.IsNullOrWhiteSpace(SellingCountries))
            {
                throw new System.IO.InvalidDataException(_typeName + " Countries value is invalid: " + SellingCountries);
            }
            // Codes match exactly and case-sensitively, and the output keeps the order of
            // allCountries. For example, "SE|NO" against [NO, DK, SE] yields NO, then SE.
            var countriesCodes = SellingCountries.Split('|');
            foreach (var country in allCountries)
            {
                if (countriesCodes.Contains(country.Code))
                {
                    yield return country;
                }
            }
        }
        public void SetProperty(RunSettingsProperty property, string value)
        {
            // Country has no case here, and any unlisted property is ignored without error. The
            // numeric cases throw FormatException for non-integer text, so CoverSize cannot be set
            // back to null through this method.
            switch (property)
            {
                case RunSettingsProperty.Category:
                    Category = value;
                    break;
                case RunSettingsProperty.Range:
                    Range = value;
                    break;
                case RunSettingsProperty.Material:
                    Material = value;
                    break;
                case RunSettingsProperty.Channels:
                    Channels = int.Parse(value);
                    break;
                case RunSettingsProperty.Height:
                    Height = int.Parse(value);
                    break;
                case RunSettingsProperty.Width:
                    Width = int.Parse(value);
                    break;
                case RunSettingsProperty.Color:
                    Color = value;
                    break;
                case RunSettingsProperty.CoverSize:
                    CoverSize = int.Parse(value);
                    break;
            }
        }
        public string GetProperty(RunSettingsProperty property)
        {
            // A null CoverSize returns an empty string, because a Nullable without a value formats
            // as empty. Country throws NullReferenceException when SelectedCountry is null, and
            // unlisted properties return string.Empty.
            switch (property)
            {
                case RunSettingsProperty.Category:
                    return Category;
                case RunSettingsProperty.Range:
                    return Range;
                case RunSettingsProperty.Material:
                    return Material;
                case RunSettingsProperty.Channels:
                    return Channels.ToString();
                case RunSettingsProperty.Height:
                    return Height.ToString();
                case RunSettingsProperty.Width:
                    return Width.ToString();
                case RunSettingsProperty.Color:
                    return Color;
                case RunSettingsProperty.CoverSize:
                    return CoverSize.ToString();
                case RunSettingsProperty.Country:
                    return SelectedCountry.Name;
                default:
                    return string.Empty;
            }
        }

        private string GenerateTypeName()
        {
            // The order differs from the parsed TypeName: Category comes before Range, Channels
            // and CoverSize come before Color, and the country code is added. For example,
            // "Braroren_Cat_R1_Steel_60_100_2_50_White_SE". SelectedCountry must be set.
            return $"Braroren_{Category}_{Range}_{Material}_{Height}_{Width}_{Channels}{(CoverSize.HasValue ? $"_{CoverSize}" : string.Empty)}_{Color}_{SelectedCountry.Code}";
        }
        public override bool Equals(object obj)
        {
            // Comparing exact runtime types keeps a subclass instance from equalling a base
            // instance.
            if (obj == null || obj.GetType() != GetType())
                return false;

            TypeDefinition other = (TypeDefinition)obj;

            bool typeNameEquals = other.TypeName == TypeName;
            bool shortCodeEquals = other.ShortCode == ShortCode;
            bool materialIdEquals = other.MaterialId == MaterialId;
            bool sellingCountriesEquals = other.SellingCountries == SellingCountries;
            // Countries are compared by Code only, and two null SelectedCountry values count as
            // equal.
            bool selectedCountryEquals = other.SelectedCountry?.Code == SelectedCountry?.Code;
            bool categoryEquals = other.Category == Category;
            bool rangeEquals = other.Range == Range;
            bool materialEquals = other.Material == Material;
            bool heightEquals = other.Height == Height;
            bool widthEquals = other.Width == Width;
            bool colorEquals = other.Color == Color;
            bool channelsEquals = other.Channels == Channels;
            bool coverSizeEquals = other.CoverSize == CoverSize;

            return typeNameEquals
                   && shortCodeEquals
                   && materialIdEquals
                   && sellingCountriesEquals
                   && selectedCountryEquals
                   && categoryEquals
                   && rangeEquals
                   && materialEquals
                   && heightEquals
                   && widthEquals
                   && colorEquals
                   && channelsEquals
                   && coverSizeEquals;
        }

        public override int GetHashCode()
        {
            unchecked // To avoid overflow exceptions
            {
                int hash = 17;

                // Uses the same members as Equals, with SelectedCountry reduced to its Code, so
                // equal instances hash alike. Since the hash changes when any of these properties
                // change, an instance must not be mutated while it is a key in a hash set or
                // dictionary.
                hash = hash * 3 + (TypeName == null ? 0 : TypeName.GetHashCode());
                hash = hash * 3 + (ShortCode == null ? 0 : ShortCode.GetHashCode());
                hash = hash * 3 + (MaterialId == null ? 0 : MaterialId.GetHashCode());
                hash = hash * 3 + (SellingCountries == null ? 0 : SellingCountries.GetHashCode());
                hash = hash * 3 + (SelectedCountry?.Code == null ? 0 : SelectedCountry.Code.GetHashCode());
                hash = hash * 3 + (Category == null ? 0 : Category.GetHashCode());
                hash = hash * 3 + (Range == null ? 0 : Range.GetHashCode());
                hash = hash * 3 + (Material == null ? 0 : Material.GetHashCode());
                hash = hash * 3 + Height.GetHashCode();
                hash = hash * 3 + Width.GetHashCode();
                hash = hash * 3 + (Color == null ? 0 : Color.GetHashCode());
                hash = hash * 3 + Channels.GetHashCode();
                hash = hash * 3 + (CoverSize is not null ? CoverSize.GetHashCode() : 0 );

                return hash;
            }
        }
    }

}
