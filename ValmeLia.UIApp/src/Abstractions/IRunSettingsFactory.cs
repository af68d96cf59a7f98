/*
 * Resets run settings, optionally to a given type, and returns the current configuration.
 */
using ValmeLia.Core.Models;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IRunSettingsFactory
    {
        void ResetRunSettings(TypeDefinition type = null);

        TypeDefinition GetCurrentConfiguration();
    }
}
