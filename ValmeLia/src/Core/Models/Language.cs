/*
 * Languages, each mapped by LanguageCulture to a culture name and a second key that
 * EnumExtensions.GetLanguageCulture and GetLanguageRvtKey return.
 */
using ValmeLia.Core.Attributes;

namespace ValmeLia.Core.Models
{
    public enum Language
    {
        /// <summary>
        /// Unknown falls back to the "en-GB" culture, the same as EnglishGB, while keeping its own
        /// key "Unknown".
        /// </summary>
        [LanguageCulture("en-GB", "Unknown")]
        Unknown = 0,

        [LanguageCulture("en-US", "English_USA")]
        EnglishUS,

        [LanguageCulture("en-GB", "English_GB")]
        EnglishGB,

        [LanguageCulture("fr-FR", "French")]
        French,

        [LanguageCulture("de-DE", "German")]
        German,

        [LanguageCulture("it-IT", "Italian")]
        Italian,

        [LanguageCulture("ja-JP", "Japanese")]
        Japanese,

        [LanguageCulture("ko-KR", "Korean")]
        Korean,

        [LanguageCulture("pl-PL", "Polish")]
        Polish,

        [LanguageCulture("es-ES", "Spanish")]
        Spanish,

        /// <summary>
        /// The Chinese entries use "zh-CHS" and "zh-CHT" rather than the language-region form used
        /// by the other entries.
        /// </summary>
        [LanguageCulture("zh-CHS", "Chinese_Simplified")]
        SimplifiedChinese,

        [LanguageCulture("zh-CHT", "Chinese_Traditional")]
        TraditionalChinese,

        [LanguageCulture("pt-BR", "Brazilian_Portuguese")]
        BrazilianPortuguese,

        [LanguageCulture("ru-RU", "Russian")]
        Russian,

        [LanguageCulture("cs-CZ", "Czech")]
        Czech,
    }
}
