using System;
using System.Reflection;
using System.Resources;

using ValmeLia.Core.Abstractions;

namespace ValmeLia.Core.Services
{
    /// <summary>
    /// Provides localization services by loading localized strings based on a specified localization key.
    /// </summary>
    /// <typeparam name="TEnum">
    /// The type of the enum that defines the localization keys.
    /// </typeparam>
    public class LocalizationService<TEnum> : ILocalizationService<TEnum> where TEnum : Enum
    {
        /// <summary>
        /// Represents the assembly in which the executing code resides.
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// Initializes a new instance of the localization service for the executing assembly.
        /// </summary>
        public LocalizationService()
        {
            _assembly = Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Retrieves the localized string based on the specified localization key.
        /// </summary>
        /// <param name="localizationKey">
        /// The key representing the localized string to retrieve
        /// </param>
        /// <returns>
        /// The localized string corresponding to the specified key.
        /// </returns>
        /// <exception cref="
        /// ArgumentException
        /// ">Thrown when the localization key is invalid or missing description attribute.
        /// </exception>
        /// <exception cref="
        /// InvalidOperationException
        /// ">Thrown when the localization key is not found in the localization file.
        /// </exception>
        public string Get(TEnum localizationKey)
        {
            // The resource key is the enum member's name from ToString, so each member name must
            // equal a resource name in strings exactly. A value with no named member yields its
            // number as the key.
            ResourceManager resourceManager = strings.ResourceManager;
            string resourceKey = localizationKey.ToString();
            if (string.IsNullOrWhiteSpace(resourceKey))
            {
                throw new ArgumentException($"{nameof(localizationKey)} is missing description" +
                                            $" attribute or is invalid.");
            }

            // Retrieve the localized string based on the key
            string localizedString = resourceManager.GetString(resourceKey);

            // GetString without a culture uses the thread's CurrentUICulture, so strings.Culture
            // does not apply here. A missing key raises an exception rather than returning null.
            if (localizedString is not null)
            {
                return localizedString;
            }
            else
            {
                throw new InvalidOperationException($"Localization key '{resourceKey}' not found in the localization file.");
            }
        }
    }
}
