/*
 * Holds a mail's subject, body, recipient and copy lists, which Post then sends.
 */
using System.Collections.Generic;

namespace ValmeLia.UIApp.Abstractions
{
    public interface IMailingService
    {
        string Body { get; set; }
        List<string> CcRecipients { get; set; }
        List<string> Recipients { get; set; }
        string Subject { get; set; }

        void Post();
    }
}
