/*
 * Reads an XML email record from the file path given as the first argument, adds its To, CC and
 * BCC addresses and any attachment paths that exist to a SimpleMapi object, then sends the
 * message. Send records the outcome in the static sendResult, and Main turns that into the process
 * exit code.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NWDSendMail
{
    /// <summary>
    /// メールを送信する実行ファイル
    /// </summary>
    internal static class Program
    {
        /// <summary>メール送信結果</summary>
        private static bool sendResult = true;

        /// <summary>メイン関数</summary>
        /// <param name="args">コマンドから渡される引数の配列</param>
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Exit ends the process here, so Send is never reached with an empty args array.
                Environment.Exit(1);
            }
            Send(args[0]);
            // Exit code 1 means no path argument, 2 means no mail was sent.
            Environment.Exit(sendResult ? 0 : 2);
        }

        /// <summary>メールを送信する</summary>
        /// <param name="sendPath">送信ファイルのパス</param>
        private static void Send(string sendPath)
        {
            try
            {
                var inf = GetDeserialized(sendPath);
                // A missing or unreadable file sends nothing, so the send counts as failed.
                if (inf is null)
                {
                    sendResult = false;
                    return;
                }

                var mapi = new Win32Mapi.SimpleMapi();
                // Lists missing from the XML are null and simply skipped.
                inf.To?.ForEach(to => mapi.AddRecipient(string.Empty, to, false));
                inf.CC?.ForEach(cc => mapi.AddRecipient(string.Empty, cc, true));
                inf.BCC?.ForEach(bcc => mapi.AddRecipientBCC(string.Empty, bcc));
                // A null Attachments list throws here, and the catch below treats that as a failed
                // send.
                foreach (var p in inf.Attachments)
                {
                    // Attachment paths that do not exist are dropped without notice, so the mail
                    // still goes out.
                    if (File.Exists(p))
                    {
                        mapi.Attach(p);
                    }
                }

                Console.WriteLine("Sending email, " + inf.Subject);
                // A false result here makes Main exit with code 2.
                sendResult = mapi.Send(inf.Subject, inf.Message, true);

                Console.WriteLine(sendResult ? "success" : "fail");
            }
            catch (Exception e)
            {
                // Exceptions from deserializing, the mapi calls or output all end here.
                Console.WriteLine(e.ToString());
                sendResult = false;
            }
        }

        /// <summary>
        /// テンポラリファイルからEmailレコードをデシリアライズします。
        /// </summary>
        /// <param name="filePath">テンポラリファイルのパス</param>
        /// <returns>Emailレコードのデシリアライズ済オブジェクト</returns>
        private static PelleVio.Email? GetDeserialized(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                var xs = new XmlSerializer(typeof(PelleVio.Email));
                // The whole file is read into a string before parsing begins.
                using var sr = new StringReader(File.ReadAllText(filePath));
                using var xtr = new XmlTextReader(sr);
                // With DTDs prohibited and no resolver, the reader cannot load DTD content or
                // external resources.
                xtr.DtdProcessing = DtdProcessing.Prohibit;
                xtr.XmlResolver = null;
                // A root element that cannot be cast to Email gives null; parse errors also give
                // null through the catch.
                return xs.Deserialize(xtr) as PelleVio.Email;
            }
            catch
            {
                return null;
            }
        }
    }
}
