/*
 * Captures one run configuration from eight Revit ribbon combo boxes. The constructor validates
 * every combo first and copies the current item texts into read-only fields only when all pass. An
 * Invalid instance therefore keeps default values: null strings, zero sizes and a null cover size.
 * Nothing changes after construction.
 */
using Autodesk.Revit.UI;
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Models
{
    public class RunSettings
    {
        private readonly string? _country;
        private readonly string? _range;
        private readonly string? _material;
        private readonly int _channels;
        private readonly int _height;
        private readonly int _width;
        private readonly string? _color;
        /// <summary>
        /// Nullable, so on an Invalid instance it reads null while the other numeric fields read
        /// zero.
        /// </summary>
        private readonly int? _coverSize;
        private readonly RunSettingsStatus _status;

        public RunSettingsStatus Status => _status;
        public string? Country => _country;
        public string? Range => _range;
        public string? Material => _material;
        public int Channels => _channels;
        public int Height => _height;
        public int Width => _width;
        public string? Color => _color;
        public int? CoverSize => _coverSize;

        public RunSettings(ComboBox countryCombo, ComboBox rangeCombo, ComboBox materialCombo, ComboBox channelsCombo, ComboBox heightCombo, ComboBox widthCombo, ComboBox colorCombo, ComboBox coverSizeCombo)
        {
            // Validation must run before the reads below, which rely on every combo having passed.
            _status = ValidateRunSettingsMembers(countryCombo, rangeCombo, materialCombo, channelsCombo, heightCombo, widthCombo, colorCombo, coverSizeCombo);

            if (_status == RunSettingsStatus.Valid)
            {
                _country = countryCombo.Current.ItemText;
                _range = rangeCombo.Current.ItemText;
                _material = materialCombo.Current.ItemText;
                // int.Parse throws FormatException when a visible item's text is not an integer;
                // for example "100" gives 100 but "100mm" fails. The same applies to height, width
                // and cover size.
                _channels = int.Parse(channelsCombo.Current.ItemText);
                _height = int.Parse(heightCombo.Current.ItemText);
                _width = int.Parse(widthCombo.Current.ItemText);
                _color = colorCombo.Current.ItemText;
                _coverSize = int.Parse(coverSizeCombo.Current.ItemText);
            }
        }

        /// <summary>
        /// Checks the combos in constructor parameter order and returns Invalid at the first one
        /// that fails, so later combos are not inspected.
        /// </summary>
        private RunSettingsStatus ValidateRunSettingsMembers(ComboBox countryCombo, ComboBox rangeCombo, ComboBox materialCombo, ComboBox channelsCombo, ComboBox heightCombo, ComboBox widthCombo, ComboBox colorCombo, ComboBox coverSizeCombo)
        {
            if (!RunSettingsComboboxCurrentValueValid(countryCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(rangeCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(materialCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(channelsCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(heightCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(widthCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(colorCombo))
                return RunSettingsStatus.Invalid;

            if (!RunSettingsComboboxCurrentValueValid(coverSizeCombo))
                return RunSettingsStatus.Invalid;

            return RunSettingsStatus.Valid;
        }

        /// <summary>
        /// A combo passes only when its current item is visible. The item text itself is not
        /// checked, so an empty or non-numeric text still passes here.
        /// </summary>
        private bool RunSettingsComboboxCurrentValueValid(ComboBox comboBox)
        {
            return comboBox.Current.Visible;
        }
    }
}
