/*
 * Checks the localization table and persisted user preferences directly, without a Revit model.
 */
using ValmeLia.Core.Models.Enums;
using ValmeLia.Core.Services;
using Xunit;

namespace ValmeLia.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Localization_returns_the_ribbon_text_and_throws_on_a_key_the_strings_lack()
        {
            var localization = new LocalizationService<LocalizationKey>();

            Assert.Equal("Validates and applies decisions.", localization.Get(LocalizationKey.SaveCommandToolTip));
            // Every key except Undefined must map to non-blank text, so a new key without a string
            // fails here.
            foreach (LocalizationKey key in Enum.GetValues(typeof(LocalizationKey)))
            {
                if (key != LocalizationKey.Undefined)
                    Assert.False(string.IsNullOrWhiteSpace(localization.Get(key)));
            }
            // Undefined has no string, and Get throws rather than returning empty text.
            Assert.Throws<InvalidOperationException>(() => localization.Get(LocalizationKey.Undefined));
        }

        [Fact]
        public void User_settings_round_trip_and_reject_a_value_of_another_type()
        {
            var userService = new UserService();
            var country = userService.GetPreference<string>(UserSetting.Country);
            try
            {
                userService.SetPreference(UserSetting.Country, "Sweden");
                // A fresh UserService reads the stored value, which shows preferences persist
                // beyond one instance.
                Assert.Equal("Sweden", new UserService().GetPreference<string>(UserSetting.Country));
                // The setting holds a bool, and asking for it as DateTime throws instead of
                // converting.
                Assert.Throws<InvalidOperationException>(() => userService.GetPreference<DateTime>(UserSetting.ConvertElementsExceedingMinMax));
            }
            finally
            {
                userService.SetPreference(UserSetting.Country, country);
            }
        }
    }
}
