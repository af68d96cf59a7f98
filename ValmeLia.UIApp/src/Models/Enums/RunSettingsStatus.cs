/*
 * Valid or invalid run settings; Invalid is zero, so it is the default.
 */
namespace ValmeLia.UIApp.Models.Enums
{
    public enum RunSettingsStatus
    {
        Invalid,
        Valid
    }
}
