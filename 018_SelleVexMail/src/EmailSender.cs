/*
 * Checks SMTP settings by sending a message titled "Test" from the address to itself. Parse,
 * connection, login and send errors reach the caller as exceptions.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace SelleVex.Mail
{
    /// <summary>
    /// Отправка писем
    /// </summary>
    public static class EmailSender
    {
        public static void TestSmtp(string emailFrom, string serverSmtp, int serverSmtpPort,
            string emailLogin, string emailPassword)

        {
            var esmdMessage = new MimeMessage
            {
                Subject = "Test"
            };

            // An invalid address throws here, before any connection is made.
            esmdMessage.From.Add(MailboxAddress.Parse(emailFrom));
            esmdMessage.To.Add(MailboxAddress.Parse(emailFrom));

            using (var esmdClient = new SmtpClient())
            {
                // Auto lets MailKit use SSL on port 465, otherwise STARTTLS when offered.
                esmdClient.Connect(serverSmtp, serverSmtpPort, SecureSocketOptions.Auto);
                esmdClient.Authenticate(emailLogin, emailPassword);
                esmdClient.Send(esmdMessage);
                // With true, a QUIT command is sent before closing.
                esmdClient.Disconnect(true);
            }
        }
    }
}
