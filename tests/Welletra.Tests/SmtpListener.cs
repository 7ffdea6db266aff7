/*
 * Runs a small SMTP server on a loopback port chosen by the system. A background thread accepts
 * connections and hands each one to a thread-pool worker that answers commands line by line. MAIL
 * opens a message, RCPT adds addresses to it, and the message is stored under a lock once DATA
 * ends with a lone dot. Messages and WaitFor read copies of that list. Decode walks the stored
 * data as a MIME entity to collect the text of its text parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Welletra.Tests
{
    /// <summary>
    /// A minimal SMTP server on 127.0.0.1 for the mail tests (EHLO/HELO, MAIL, RCPT, DATA, QUIT;
    /// no AUTH; like any server it refuses DATA before a recipient). Keeps each message's
    /// recipients, raw data and the decoded text of its text parts.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        public class Message
        {
            /// <summary>
            /// Addresses taken from between the angle brackets of each RCPT line.
            /// </summary>
            public readonly List<string> Recipients = new List<string>();
            /// <summary>
            /// Data is the DATA section with dot-stuffing removed and CRLF line ends; Text is what
            /// Decode extracts from Data.
            /// </summary>
            public string Data;
            public string Text;
        }

        /// <summary>
        /// Port 0 lets the system pick a free port; the constructor reads the chosen port back.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Message> messages = new List<Message>();

        public int Port { get; }

        public SmtpListener()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                // The accept loop runs until Stop makes AcceptTcpClient throw, and that exception
                // ends the thread quietly.
                try { while (true) { TcpClient c = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Talk(c)); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while workers keep adding
        /// messages.
        /// </summary>
        public List<Message> Messages { get { lock (messages) return messages.ToList(); } }

        /// <summary>Polls until at least count messages arrived or the timeout passes.</summary>
        public List<Message> WaitFor(int count, int seconds = 30)
        {
            // Checks every 100 ms and returns whatever has arrived even if the count was not
            // reached, leaving the caller's assertions to report the shortfall.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (Messages.Count < count && DateTime.Now < end) Thread.Sleep(100);
            return Messages;
        }

        public void Dispose() { listener.Stop(); }

        private void Talk(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                // UTF8Encoding(false) writes no byte-order mark before the greeting; the CRLF
                // NewLine and AutoFlush send each reply at once as a full SMTP line.
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost SMTP");
                Message message = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The verb is the first four characters in upper case, so "ehlo x" and "EHLO"
                    // both match; lines shorter than four characters are compared whole.
                    string verb = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    if (verb == "MAIL") message = new Message();
                    if (verb == "RCPT") message.Recipients.Add(Regex.Match(line, "<(.*)>").Groups[1].Value);
                    // DATA before any RCPT is refused with 503, and continue skips the usual 250
                    // reply.
                    if (verb == "DATA" && message.Recipients.Count == 0) { writer.WriteLine("503 need RCPT"); continue; }
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        StringBuilder data = new StringBuilder();
                        // Reads until a line that holds only a dot; on other lines a leading dot
                        // is dot-stuffing and is removed, so "..x" is stored as ".x".
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        message.Data = data.ToString();
                        message.Text = Decode(message.Data);
                        lock (messages) messages.Add(message);
                    }
                    if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                    // Every verb except QUIT and a refused DATA gets a 250 here, including the
                    // reply after a message's data has been read.
                    writer.WriteLine(verb == "EHLO" || verb == "HELO" ? "250 localhost" : "250 OK");
                }
            }
        }

        /// <summary>Decoded text of a MIME entity: its text parts, each by its transfer encoding.</summary>
        private static string Decode(string entity)
        {
            // The headers end at the first blank line; folded header lines (a CRLF followed by a
            // space or tab) are joined before headers are searched.
            int split = entity.IndexOf("\r\n\r\n");
            string head = Regex.Replace(split < 0 ? entity : entity.Substring(0, split), "\r\n[ \t]+", " ");
            string body = split < 0 ? "" : entity.Substring(split + 4);
            string type = Header(head, "Content-Type");
            // A boundary parameter, quoted or not, marks a multipart entity.
            Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (boundary.Success)
            {
                // Splitting on "--boundary" puts the preamble first, which is skipped, and the
                // piece after the closing delimiter starts with "--", which is also skipped; each
                // remaining part is decoded recursively and the texts are joined.
                string[] parts = body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None);
                return string.Concat(parts.Skip(1).Where(p => !p.StartsWith("--")).Select(p => Decode(p.TrimStart('\r', '\n'))));
            }
            // Non-text parts, such as the logo image, contribute nothing; an entity with no
            // Content-Type counts as text.
            if (type != "" && !type.StartsWith("text/", StringComparison.OrdinalIgnoreCase)) return "";
            string encoding = Header(head, "Content-Transfer-Encoding").ToLowerInvariant();
            if (encoding == "base64") return Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\r\n", "")));
            if (encoding == "quoted-printable")
            {
                // Soft line breaks ("=" then CRLF) are removed first; each "=XY" then becomes the
                // byte with hex value XY, and the bytes are read as UTF-8, so "=C3=A9" gives é.
                byte[] bytes = Encoding.ASCII.GetBytes(body.Replace("=\r\n", ""));
                List<byte> text = new List<byte>();
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (bytes[i] == '=' && i + 2 < bytes.Length) { text.Add(Convert.ToByte(Encoding.ASCII.GetString(bytes, i + 1, 2), 16)); i += 2; }
                    else text.Add(bytes[i]);
                }
                return Encoding.UTF8.GetString(text.ToArray());
            }
            // Any other transfer encoding, such as 7bit, or none at all, leaves the body as it is.
            return body;
        }

        private static string Header(string head, string name)
        {
            // With Multiline, the pattern matches the header at the start of any line; the first
            // match wins, and the trimmed value is returned, or "" when the header is absent.
            Match m = Regex.Match(head, "^" + name + ":[ \t]*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value.Trim() : "";
        }
    }
}
