/*
 * Builds a mailto link from the settable Subject, Body, Recipients and CcRecipients and opens it
 * with Process.Start, reporting launch problems through IMessageFactory. Set the properties first,
 * then call Post. Post validates them, then polls the started process for up to five seconds to
 * see whether it runs.
 */
using ValmeLia.Core.Extensions;
using Onbox.Core.V9;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ValmeLia.UIApp.Abstractions
{
    public class MailingService : IMailingService
    {
        private readonly IMessageFactory _msgFactory;
        public string Subject { get; set; } = string.Empty;
        public List<string> Recipients { get; set; } = new();
        public List<string> CcRecipients { get; set; } = new();
        public string Body { get; set; } = string.Empty;

        public MailingService(IMessageFactory msgFactory)
        {
            _msgFactory = msgFactory;
        }

        public void Post()
        {
            // Invalid input throws ArgumentException instead of going through the message factory,
            // so callers must handle it; an empty Body is allowed.
            if (!Recipients.Any())
                throw new ArgumentException("There have to be minimum one recipient defined");
            if(string.IsNullOrWhiteSpace(Subject))
                throw new ArgumentException("Subject have to be defined");

            // Subject and Body are escaped into the link only, so calling Post again sends the same
            // text.
            var subject = Uri.EscapeDataString(Subject);
            var body = Uri.EscapeDataString(Body);
            var to = string.Join(",", Recipients);
            // With no Cc entries a single space is put after cc= rather than leaving the value
            // empty.
            var cc = CcRecipients.Any() ? string.Join(",", CcRecipients) : " ";
            string mailto = $"mailto:{to}?cc={cc}&subject={subject}&body={body}";

            Process? proc = null;
            try
            {
                proc = Process.Start(mailto);
            }
            catch (Exception)
            {
                _msgFactory.ErrorCantOpenEmailClient();
                return;                
            }

            // No process is returned when the link was handed to a mail client already running.
            if (proc == null)
                return;

            // Polls IsRunning every 500 ms until it reports true or 5000 ms have passed: at most
            // 10 sleeps, blocking the calling thread for about five seconds in the worst case.
            var isRunning = false;
            int waitTime = 5000;
            int sleepTime = 500;
            int elapsedTime = 0;
            while (!isRunning && elapsedTime < waitTime)
            {
                if (proc.IsRunning())
                    isRunning = true;
                else
                {
                    Thread.Sleep(sleepTime);
                    elapsedTime += sleepTime;
                }
            }
            proc.Dispose();


            // A process that never reported running within the wait is reported the same way as a
            // failed start.
            if(!isRunning)
                _msgFactory.ErrorCantOpenEmailClient();
        }
    }
}
