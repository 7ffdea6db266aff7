using System;
using System.Collections.Generic;
using System.IO;
using LibNotifier;
using MailSystem;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// SendMail and SendErrorMail through WelletraSystem, with mail settings pointing at a local
    /// SMTP listener.
    /// </summary>
    public class MailTests : IDisposable
    {
        /// <summary>
        /// The listener's port is chosen by the system when it starts, so tests never compete for a
        /// fixed port.
        /// </summary>
        private readonly SmtpListener smtp = new SmtpListener();

        public MailTests()
        {
            WelletraSystem.Instance().MailSettings = new MailSettings
            {
                SenderEmailAddress = "mail-tests@localhost",
                SenderPassword = "mail-secret",
                OutgoingServer = "127.0.0.1",
                Port = smtp.Port,
                EnableSsl = false
            };
        }

        public void Dispose() { smtp.Dispose(); }

        [Fact]
        public void SendMailSendsEachMailWithItsBodyAndSkipsOneWithoutReceivers()
        {
            // The first mail has no ReceiverEmailAddressList and must be skipped, which is why
            // only two messages arrive.
            List<Mail> mails = new List<Mail>
            {
                new Mail { Subject = "Nobody", Body = "lost", MailType = MailType.General },
                new Mail { Subject = "Note", Body = "<b>plain</b> note", MailType = MailType.General,
                           ReceiverEmailAddressList = new List<string> { "ann@localhost" } },
                new Mail { Subject = "Join", Body = "Come & see", MailType = MailType.Invitation,
                           SenderName = "Tom & Jerry", SenderEmailAddress = "tom@localhost", FolderNane = "Team <One>",
                           ReceiverEmailAddressList = new List<string> { "bob@localhost", "cy@localhost" } }
            };
            TestObserver observer = new TestObserver();
            WelletraSystem.Instance().SendMail(mails, observer);
            Assert.True(observer.Wait<SendMailResponse>().isSuccess);

            // The indexes assume the mails arrive in list order: sent[0] is the general note and
            // sent[1] is the invitation.
            List<SmtpListener.Message> sent = smtp.Messages;
            Assert.Equal(2, sent.Count);
            Assert.Equal(new[] { "ann@localhost" }, sent[0].Recipients);
            // The general mail's body tags come through unescaped, unlike the invitation's sender
            // name.
            Assert.Contains("<b>plain</b> note", sent[0].Text);
            Assert.Equal(new[] { "bob@localhost", "cy@localhost" }, sent[1].Recipients);
            Assert.Contains("Tom &amp; Jerry has invited you", sent[1].Text);
            Assert.Contains("“Team &lt;One&gt;”", sent[1].Text);
            Assert.Contains("src='cid:welletra-logo'", sent[1].Text);

            // Every message carries the logo image itself, not only the first one sent.
            string logo = Convert.ToBase64String(File.ReadAllBytes(
                Path.Combine(Path.GetDirectoryName(typeof(MailFormat).Assembly.Location), "Welletra-Logo.png")));
            // Data holds the raw message, in which base64 is wrapped over lines; removing CRLF
            // joins the lines so the whole encoded logo can be matched as one string.
            Assert.All(sent, m => Assert.Contains(logo, m.Data.Replace("\r\n", "")));
        }

        [Fact]
        public void SendErrorMailReachesTheSendersOwnAddress()
        {
            WelletraSystem.Instance().SendErrorMail("Sync failed <disk full>");

            // SendErrorMail takes no observer, so the test polls the listener for up to 30 seconds
            // until one message is there.
            List<SmtpListener.Message> sent = smtp.WaitFor(1);
            Assert.Single(sent);
            // The only recipient is the SenderEmailAddress from the MailSettings set in the
            // constructor.
            Assert.Equal(new[] { "mail-tests@localhost" }, sent[0].Recipients);
            Assert.Contains("Sync failed <disk full>", sent[0].Text);
        }
    }
}
