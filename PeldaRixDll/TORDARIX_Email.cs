using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PeldaRixDll
{
    /// <summary>
    /// A new message in the user's mail program, opened through the desktop's mail opener
    /// (xdg-email): recipients, subject, body and attachments filled in, the user sends it.
    /// </summary>
    public class TORDARIX_Email
    {
        private readonly List<string> recipients = new List<string>();
        private readonly List<string> attachments = new List<string>();

        public void AddRecipientTo(string address)
        {
            recipients.Add(address);
        }

        public void AddAttachment(string filePath)
        {
            attachments.Add(filePath);
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>Throws when no mail program can be opened.</summary>
        public void SendMailPopup(string subject, string body)
        {
            string arguments = "--utf8 --subject " + Quote(subject) + " --body " + Quote(body)
                + string.Concat(attachments.Select(a => " --attach " + Quote(a)))
                + string.Concat(recipients.Select(r => " " + Quote(r)));
            using (Process mail = Process.Start(new ProcessStartInfo("xdg-email", arguments) { UseShellExecute = false }))
            {
                if (!mail.WaitForExit(30000) || mail.ExitCode != 0)
                    throw new InvalidOperationException("No mail program could be opened (xdg-email exit code " + (mail.HasExited ? mail.ExitCode.ToString() : "none") + ").");
            }
        }
    }
}
