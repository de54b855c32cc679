using System.Collections.Generic;

namespace PelleVio
{
    /// <summary>
    /// A mail to send, written as XML by one program of the suite and read back by NWDSendMail.
    /// </summary>
    public class Email
    {
        public List<string> To { get; set; } = new List<string>();

        public List<string> CC { get; set; } = new List<string>();

        public List<string> BCC { get; set; } = new List<string>();

        public List<string> Attachments { get; set; } = new List<string>();

        public string Subject { get; set; }

        public string Message { get; set; }
    }
}
