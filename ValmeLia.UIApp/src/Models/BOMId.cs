/*
 * Identifies a bill of materials kind; Description attributes give display names.
 */
using System.ComponentModel;

namespace ValmeLia.UIApp.Models
{
    public enum BOMId
    {
        Undefined,
        [Description("BOM Order")]
        Order,
        [Description("BOM Installation")]
        Installation
    }
}
