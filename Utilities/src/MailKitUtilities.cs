/*
 * Sends one plain-text message from a fixed sender to a fixed recipient, with the body built as
 * text, a line break, then the optional stack string.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Utilities
{
    public static class MailKitUtilities
    {
        /// <summary>
        /// Просто отсылает e-mail.
        /// </summary>
        /// <param name="subject">Тема сообщеня.</param>
        /// <param name="text">Тело сообщения.</param>
        public static void SendEMail(string subject, string text, string stack = "")
        {
            var mail = new MimeMessage();
            mail.From.Add(new MailboxAddress("Develop", "no.reply@mail.example"));
            mail.To.Add(new MailboxAddress("developer", "developer@mail.example"));
            mail.Subject = subject;
            mail.Body = new TextPart("plain")
            {
                Text = text + "\r\n" + stack
            };

            using (var client = new SmtpClient())
            {
                client.CheckCertificateRevocation = true;
                // Connects to a fixed relay on port 25 with no TLS negotiation; errors from
                // connecting or sending reach the caller, and the using block disposes the client
                // either way.
                client.Connect("smtp-relay.mail.example", 25, SecureSocketOptions.None);
                client.Send(mail);
                client.Disconnect(true);
            }
        }
    }
}
