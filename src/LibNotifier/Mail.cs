using System.Collections.Generic;

namespace LibNotifier
{
    /// <summary>
    /// A mail to send; MailFormat builds its body from MailType. Attachment is a file path.
    /// </summary>
    public class Mail
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public MailType MailType { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string FolderNane { get; set; }
        public string LogoUrl { get; set; }
        public string Attachment { get; set; }
        public List<string> ReceiverEmailAddressList { get; set; }
    }
}
