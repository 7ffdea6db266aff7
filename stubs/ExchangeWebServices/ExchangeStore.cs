// Stand-in for an Exchange server, the one the EWS Managed API (Microsoft.Exchange.WebServices) talks
// to: its host name and mail domain are settings read at each use, and its mailboxes are kept in
// memory for the life of the process.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The server. Its EWS endpoint is https://WELLETRA_EWS_HOST/EWS/Exchange.asmx and it holds the
    /// mailboxes of WELLETRA_EWS_DOMAIN; a mailbox is made the first time anything reaches it.
    /// </summary>
    public static class ExchangeStore
    {
        private static readonly Dictionary<string, Mailbox> mailboxes = new Dictionary<string, Mailbox>(StringComparer.OrdinalIgnoreCase);

        internal static string Host
        {
            get { return Setting("WELLETRA_EWS_HOST"); }
        }

        internal static string Domain
        {
            get { return Setting("WELLETRA_EWS_DOMAIN"); }
        }

        private static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? "localhost" : value;
        }

        /// <summary>
        /// Whether the address is of the server's mail domain.
        /// </summary>
        internal static bool InDomain(string address)
        {
            return address.Contains("@") && string.Equals(address.Substring(address.LastIndexOf('@') + 1), Domain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The mailbox of an address of the domain, or null while nothing has reached it.
        /// </summary>
        public static Mailbox Find(string address)
        {
            Mailbox mailbox;
            mailboxes.TryGetValue(address, out mailbox);
            return mailbox;
        }

        /// <summary>
        /// The mailbox of a user given by full address or by the name before "@"; null for an
        /// address of another domain, whose mailbox is not on this server.
        /// </summary>
        internal static Mailbox Open(string user)
        {
            string address = user.Contains("@") ? user : user + "@" + Domain;
            if (!InDomain(address))
            {
                return null;
            }
            Mailbox mailbox = Find(address);
            if (mailbox == null)
            {
                mailbox = new Mailbox(address.ToLowerInvariant());
                mailboxes.Add(mailbox.Address, mailbox);
            }
            return mailbox;
        }
    }

    /// <summary>
    /// One user's folders on the server.
    /// </summary>
    public sealed class Mailbox
    {
        internal Mailbox(string address)
        {
            Address = address;
            Calendar = new List<Appointment>();
            Inbox = new List<EmailMessage>();
            SentItems = new List<EmailMessage>();
        }

        public string Address { get; private set; }
        public List<Appointment> Calendar { get; private set; }
        public List<EmailMessage> Inbox { get; private set; }
        public List<EmailMessage> SentItems { get; private set; }
    }
}
