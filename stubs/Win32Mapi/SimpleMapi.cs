// Stand-in for Win32Mapi.SimpleMapi, a Simple MAPI wrapper over the Windows mail client, which this
// machine lacks. It plays the mail client: Send writes the message into the outbox folder named by
// the NWD_OUTBOX environment variable (default: "outbox" in the temp folder), one folder a message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Win32Mapi
{
    public class SimpleMapi
    {
        private readonly List<string> to = new List<string>();
        private readonly List<string> cc = new List<string>();
        private readonly List<string> bcc = new List<string>();
        private readonly List<string> attachments = new List<string>();

        private static string Recipient(string name, string address) =>
            string.IsNullOrEmpty(name) ? address : $"{name} <{address}>";

        public void AddRecipient(string name, string address, bool cc)
        {
            (cc ? this.cc : to).Add(Recipient(name, address));
        }

        public void AddRecipientBCC(string name, string address)
        {
            bcc.Add(Recipient(name, address));
        }

        public void Attach(string path)
        {
            attachments.Add(path);
        }

        /// <summary>Hands the message to the outbox; false when it cannot be written. Shows no dialog.</summary>
        public bool Send(string subject, string body, bool dialog)
        {
            try
            {
                var outbox = Environment.GetEnvironmentVariable("NWD_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "outbox");
                var folder = Path.Combine(outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                var text = new StringBuilder()
                    .AppendLine("To: " + string.Join(", ", to))
                    .AppendLine("Cc: " + string.Join(", ", cc))
                    .AppendLine("Bcc: " + string.Join(", ", bcc))
                    .AppendLine("Subject: " + subject);
                foreach (var path in attachments)
                {
                    text.AppendLine("Attachment: " + Path.GetFileName(path));
                    File.Copy(path, Path.Combine(folder, Path.GetFileName(path)));
                }
                File.WriteAllText(Path.Combine(folder, "message.txt"), text.AppendLine().Append(body).ToString());
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
