/*
 * Reads metadata attached to enum members by attributes: description, parameter name, fitting
 * identifier, culture, second language key and help URI. Each lookup turns the value into its
 * member name, gets the matching field by reflection and reads one attribute from it, returning an
 * empty string when the value has no named member or the attribute is absent. GetEnumAttribute is
 * the shared path for the culture, key and URI readers. The class also lists all values of an enum
 * type, splits a description on a separator and compares two enum values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ValmeLia.Core.Attributes;

namespace ValmeLia.Core.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);

            // A value with no named member, such as (FittingType)42, gives a null name and ends
            // here with an empty string.
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            var field = type.GetField(name);

            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? string.Empty;
        }
        public static IEnumerable<T> GetValues<T>()
        {
            // T is not constrained to Enum, so a non-enum T throws from Enum.GetValues at call
            // time.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
        public static string[]? DescriptionSplit(this Enum value, char separator)
        {
            var description = value.GetDescription();

            if (description is null) return null;

            // With separator ',' a description "A,B" yields ["A","B"]; one without the separator,
            // including an empty one, yields a one-element array.
            return !description.Contains(separator) ? new[] { description } : description.Split(separator);
        }
        public static string GetParameterName(this Enum value)
        {
            var type = value.GetType();
            var name = type.GetEnumName(value);

            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            var field = type.GetField(name);

            return field?.GetCustomAttribute<ParameterNameAttribute>()?.ParameterName ?? string.Empty;
        }
        public static bool EqualsToOther(this Enum currentEnum, Enum comparedEnum, bool compareStringValues = false, bool compareDescriptions = false)
        {
            if (comparedEnum is null) throw new ArgumentNullException(nameof(comparedEnum));

            Type currentEnumType = currentEnum.GetType();
            Type comparedEnumType = comparedEnum.GetType();

            // Different enum types never compare equal, even with the same number:
            // FittingType.Straight and RunSettingsProperty.Country are both 1 but give false.
            if (currentEnumType != comparedEnumType) return false;

            var comparedValue = Convert.ChangeType(comparedEnum, currentEnumType);

            if (!currentEnum.Equals(comparedValue)) return false;
            // The optional flags add name and description checks after the value check; both are
            // off by default.
            if (compareStringValues && currentEnum.ToString() != comparedEnum.ToString()) return false;
            if (compareDescriptions && currentEnum.GetDescription() != comparedEnum.GetDescription()) return false;

            return true;
        }
        public static string GetFittingIdentifier(this Enum value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            Type type = value.GetType();

            if (!type.IsEnum) throw new ArgumentException("The value parameter must be an Enum.", nameof(value));

            var name = Enum.GetName(type, value);

            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            var field = type.GetField(name);

            return field?.GetCustomAttribute<FittingIdentifierAttribute>()?.FittingIdentifier ?? string.Empty;
        }
        public static string GetLanguageCulture(this Enum value)
        {
            // Language.Unknown yields "en-GB" here, the same culture as Language.EnglishGB.
            return GetEnumAttribute<LanguageCultureAttribute>(value, attr => attr?.Culture);
        }
        public static string GetHelpPageUri(this Enum value)
        {
            return GetEnumAttribute<HelpPageUriAttribute>(value, attr => attr?.Uri);
        }
        public static string GetLanguageRvtKey(this Enum value)
        {
            return GetEnumAttribute<LanguageCultureAttribute>(value, attr => attr?.RvtKey);
        }
        private static string GetEnumAttribute<T>(this Enum value, Func<T, string> attrSelector) where T : Attribute
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            Type type = value.GetType();

            if (!type.IsEnum) throw new ArgumentException("The value parameter must be an Enum.", nameof(value));

            var name = Enum.GetName(type, value);

            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            var field = type.GetField(name);

            var attribute = field?.GetCustomAttribute<T>();

            // The selector receives null when the field lacks attribute T, so each caller's
            // selector passes null through with ?. and the result falls back to an empty string.
            return attrSelector(attribute) ?? string.Empty;
        }
    }
}
