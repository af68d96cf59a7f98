/*
 * Rule for choosing where a tree starts: the closest or the youngest element.
 */
namespace ValmeLia.UIApp.Models.Enums
{
    public enum TreeStart
    {
        Undefined,
        Closest,
        Youngest
    }
}
