/*
 * Attribute pairing a culture name with a second key string; EnumExtensions returns each through
 * GetLanguageCulture and GetLanguageRvtKey.
 */
using System;

namespace ValmeLia.Core.Attributes
{
    public class LanguageCultureAttribute : Attribute
    {
        public string Culture { get; }
        public string RvtKey { get; private set; }
        public LanguageCultureAttribute(string culture, string rvtKey)
        {
            Culture = culture;
            RvtKey = rvtKey;
        }
    }
}
