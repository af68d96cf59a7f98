/*
 * Contract for user-facing messages: invalid selection, family load warnings, overwrite and
 * conversion errors, and a mail client that cannot open.
 */
using ValmeLia.UIApp.Models;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IMessageFactory
    {
        void ErrorInvalidSelection();

        void LoadFamiliesWarning(FamiliesLoadReport report);

        void ShowOverwriteErrors(OverwriteReport overwriteReport, ConversionReport conversionReport);

        void ErrorCantOpenEmailClient();
    }
}
