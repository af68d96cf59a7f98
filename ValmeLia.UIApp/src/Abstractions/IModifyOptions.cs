/*
 * Options passed to modify operations: the Scope to act on and an ordering flag.
 */
using ValmeLia.UIApp.Models.Enums;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IModifyOptions
    {
        Scope Scope { get; set; }
        bool ModifyInOrder { get; set; }
    }
}
