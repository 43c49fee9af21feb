/*
 * Opens the user's mail client with a prefilled message by building a mailto link and starting it
 * without elevation.
 */
using taldario.PDFCreator.Setup.Shared;
using System;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class EmailHelper : IEmailHelper
    {
        private readonly IProcessStarter _processStarter;

        public EmailHelper(IProcessStarter processStarter)
        {
            _processStarter = processStarter;
        }

        public void SendMail(string recipient, string subject, string body)
        {
            // Subject and body are percent-encoded, so "a b&c" becomes a%20b%26c and cannot break
            // the query; the recipient is inserted as given.
            string subjectEncoded = Uri.EscapeDataString(subject);
            string bodyEncoded = Uri.EscapeDataString(body);

            string mailToString = $"mailto:{recipient}?subject={subjectEncoded}&body={bodyEncoded}";

            _processStarter.StartUnelevated(mailToString);
        }
    }
}
