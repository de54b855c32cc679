/*
 * Runs NWDSendMail.exe on an XML mail description and checks its exit code, its console text and
 * what appears in the outbox folder named by NWD_OUTBOX. MailFile writes a description with two To
 * addresses, one CC, one BCC and two attachments, one of which does not exist. The exit codes
 * these tests see are 0 on success, 1 with no argument, and 2 for a missing or non-Email file or
 * an outbox that can't be created.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class NWDSendMailTests
    {
        private readonly string folder = Programs.TempFolder();
        /// <summary>
        /// Not readonly, because one test points it at a different path before calling Send.
        /// </summary>
        private string outbox;

        public NWDSendMailTests()
        {
            outbox = Path.Combine(folder, "outbox");
        }

        /// <summary>
        /// Send reads outbox at call time, so a change made before the call takes effect.
        /// </summary>
        private (int ExitCode, string Output) Send(params string[] arguments) =>
            Programs.Run("NWDSendMail.exe", string.Join(" ", arguments), new Dictionary<string, string> { ["NWD_OUTBOX"] = outbox });

        private string MailFile()
        {
            var attachment = Path.Combine(folder, "report.txt");
            File.WriteAllText(attachment, "report");
            var mail = Path.Combine(folder, "mail.xml");
            // The attachment paths are inserted into the XML; gone.txt is never written.
            File.WriteAllText(mail, $@"<Email>
  <To><string>a@example.com</string><string>b@example.com</string></To>
  <CC><string>c@example.com</string></CC>
  <BCC><string>d@example.com</string></BCC>
  <Attachments><string>{attachment}</string><string>{Path.Combine(folder, "gone.txt")}</string></Attachments>
  <Subject>Monthly report</Subject>
  <Message>See the report.</Message>
</Email>");
            return mail;
        }

        [Fact]
        public void SendsTheDescribedMailWithTheAttachmentsThatExist()
        {
            var (exitCode, output) = Send(MailFile());
            Assert.Equal(0, exitCode);
            Assert.Equal("Sending email, Monthly report\nsuccess\n", output);
            // Each sent mail becomes one subfolder that holds message.txt and copies of the
            // attachments.
            var message = Assert.Single(Directory.GetDirectories(outbox));
            var text = File.ReadAllText(Path.Combine(message, "message.txt"));
            Assert.Contains("To: a@example.com, b@example.com\n", text);
            Assert.Contains("Cc: c@example.com\n", text);
            Assert.Contains("Bcc: d@example.com\n", text);
            Assert.Contains("Subject: Monthly report\n", text);
            Assert.EndsWith("See the report.", text);
            Assert.Equal("report", File.ReadAllText(Path.Combine(message, "report.txt")));
            // The missing attachment is skipped and the mail is still sent.
            Assert.False(File.Exists(Path.Combine(message, "gone.txt")));
        }

        [Fact]
        public void NoArgumentExitsWithOne()
        {
            Assert.Equal(1, Send().ExitCode);
        }

        [Fact]
        public void MissingOrUnreadableFileSendsNothing()
        {
            var notAnEmail = Path.Combine(folder, "other.xml");
            File.WriteAllText(notAnEmail, "<Other/>");
            Assert.Equal(2, Send(Path.Combine(folder, "missing.xml")).ExitCode);
            Assert.Equal(2, Send(notAnEmail).ExitCode);
            // A rejected input stops before the outbox folder is created.
            Assert.False(Directory.Exists(outbox));
        }

        [Fact]
        public void OutboxThatCannotBeWrittenFailsTheSend()
        {
            // A plain file named blocked means blocked/outbox can't be created as a folder, so the
            // send fails.
            File.WriteAllText(Path.Combine(folder, "blocked"), "");
            outbox = Path.Combine(folder, "blocked", "outbox");
            var (exitCode, output) = Send(MailFile());
            Assert.Equal(2, exitCode);
            Assert.EndsWith("fail\n", output);
        }
    }
}
