/*
 * Holds mail-sending settings as plain properties: addresses, sender credentials, server, port and
 * SSL flag. Nothing here validates them, and Port defaults to 0.
 */
namespace LibNotifier
{
    public class MailSettings
    {
        public string ErrorMailAddress { get; set; }
        public string SupportMailAddress { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderPassword { get; set; }
        public string OutgoingServer { get; set; }
        public int Port { get; set; }
        public bool EnableSsl { get; set; }
    }
}
