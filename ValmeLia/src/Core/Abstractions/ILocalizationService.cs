/*
 * Declares a lookup returning a string for a key of any enum type.
 */
using System;

namespace ValmeLia.Core.Abstractions
{
    public interface ILocalizationService<TEnum> where TEnum : Enum
    {
        string Get(TEnum localizationKey);
    }
}
