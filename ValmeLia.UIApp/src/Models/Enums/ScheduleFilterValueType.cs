/*
 * Kinds of value a schedule filter can hold, including null.
 */
namespace ValmeLia.UIApp.Models.Enums
{
    public enum ScheduleFilterValueType
    {
        Undefined,
        Double,
        ElementId,
        Integer,
        Null,
        String
    }
}
