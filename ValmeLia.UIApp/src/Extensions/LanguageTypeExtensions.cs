/*
 * Maps a Revit LanguageType to a Language by comparing its enum name with each language's
 * GetLanguageRvtKey, returning the first match or Language.Unknown.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using ValmeLia.Core.Extensions;
using ValmeLia.Core.Models;

namespace ValmeLia.UIApp.Extensions;

public static class LanguageTypeExtensions
{
    public static Language GetLanguage(this LanguageType languageType)
    {
        foreach (Language language in Enum.GetValues(typeof(Language)))
        {
            var key = language.GetLanguageRvtKey();

            if (languageType.ToString() == key)
            {
                return language;
            }
        }

        return Language.Unknown;
    }
}
