/*
 * Horizontal or vertical orientation; Undefined, the zero value, is the default.
 */
namespace ValmeLia.UIApp.Models.Enums
{
    public enum Orientation
    {
        Undefined,
        Horizontal,
        Vertical
    }
}
