/*
 * Status of a market reference check, as returned by IValidationService.GetReferenceStatus; each
 * value's Description holds its display text, and Undefined is the default zero value.
 */
using System.ComponentModel;

namespace ValmeLia.UIApp.Models.Enums
{
    public enum ReferenceStatus
    {
        Undefined,
        [Description("Valid")]
        Valid,
        [Description("Not_Compatible")]
        NotComapatible,
        [Description("Not_Existing")]
        NotExisting,
        [Description("Commercial_Status_Issues")]
        CommercialStatusIssues,
        [Description("NO REFERENCE FOUND")]
        NoReferenceFound
    }
}
