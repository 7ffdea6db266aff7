// Stand-in for the EWS Managed API's items (Microsoft.Exchange.WebServices.Data): appointments and
// mail messages with their bodies and file attachments. Saving, updating and sending put copies of
// them into the mailboxes of the in-memory server of ExchangeStore.cs.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType
    {
        HTML
    }

    public enum Importance
    {
        Low,
        Normal,
        High
    }

    public enum SendInvitationsMode
    {
        SendToNone
    }

    public enum ConflictResolutionMode
    {
        AlwaysOverwrite
    }

    public enum SendInvitationsOrCancellationsMode
    {
        SendToAllAndSaveCopy
    }

    public sealed class MessageBody
    {
        public BodyType BodyType { get; set; }
        public string Text { get; set; }

        public static implicit operator MessageBody(string text)
        {
            return new MessageBody { Text = text };
        }
    }

    /// <summary>
    /// A file attached to an item; its content is read when it is added.
    /// </summary>
    public sealed class FileAttachment
    {
        internal FileAttachment(string fileName)
        {
            FileName = fileName;
            Content = File.ReadAllBytes(fileName);
        }

        public string FileName { get; private set; }
        public byte[] Content { get; private set; }
        public string ContentId { get; set; }

        internal FileAttachment Copy()
        {
            return (FileAttachment)MemberwiseClone();
        }
    }

    public sealed class AttachmentCollection : List<FileAttachment>
    {
        public FileAttachment AddFileAttachment(string fileName)
        {
            FileAttachment attachment = new FileAttachment(fileName);
            Add(attachment);
            return attachment;
        }
    }

    /// <summary>
    /// What appointments and messages share. The server keeps copies, so later changes to an item
    /// reach it only through the next save, update or send.
    /// </summary>
    public abstract class Item
    {
        protected Item(ExchangeService service)
        {
            Service = service;
            Attachments = new AttachmentCollection();
        }

        internal ExchangeService Service { get; private set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }
        public AttachmentCollection Attachments { get; private set; }

        internal virtual Item Copy()
        {
            Item copy = (Item)MemberwiseClone();
            if (Body != null)
            {
                copy.Body = new MessageBody { BodyType = Body.BodyType, Text = Body.Text };
            }
            copy.Attachments = new AttachmentCollection();
            foreach (FileAttachment attachment in Attachments)
            {
                copy.Attachments.Add(attachment.Copy());
            }
            return copy;
        }
    }

    public sealed class Appointment : Item
    {
        private string id;

        public Appointment(ExchangeService service) : base(service)
        {
            RequiredAttendees = new List<string>();
        }

        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public Importance Importance { get; set; }
        public List<string> RequiredAttendees { get; private set; }

        /// <summary>
        /// The stand-in keeps no recurrence, so every item is a single one.
        /// </summary>
        public bool IsRecurring
        {
            get { return false; }
        }

        /// <summary>
        /// Stores the item in the calendar of the service's mailbox (the organizer's); SendToNone
        /// sends it to nobody else.
        /// </summary>
        public void Save(SendInvitationsMode sendInvitationsMode)
        {
            Mailbox organizer = Service.Connect();
            id = Guid.NewGuid().ToString();
            PutInto(organizer);
        }

        /// <summary>
        /// AlwaysOverwrite: this item's values replace the stored ones. SendToAllAndSaveCopy: the
        /// organizer keeps the updated item and each required attendee of the server's domain gets
        /// it in the calendar (other domains' mailboxes are not on this server).
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            if (id == null)
            {
                throw new InvalidOperationException("This operation can't be performed because this service object doesn't have an Id.");
            }
            PutInto(Service.Connect());
            foreach (string attendee in RequiredAttendees)
            {
                Mailbox mailbox = ExchangeStore.Open(attendee);
                if (mailbox != null)
                {
                    PutInto(mailbox);
                }
            }
        }

        private void PutInto(Mailbox mailbox)
        {
            mailbox.Calendar.RemoveAll(a => a.id == id);
            mailbox.Calendar.Add((Appointment)Copy());
        }

        internal override Item Copy()
        {
            Appointment copy = (Appointment)base.Copy();
            copy.RequiredAttendees = new List<string>(RequiredAttendees);
            return copy;
        }
    }

    public sealed class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service)
        {
            ToRecipients = new List<string>();
        }

        public List<string> ToRecipients { get; private set; }

        /// <summary>
        /// Delivers a copy, body and attachments, to the inbox of each recipient of the server's
        /// domain and keeps one in the sender's sent items.
        /// </summary>
        public void SendAndSaveCopy()
        {
            Mailbox sender = Service.Connect();
            if (ToRecipients.Count == 0)
            {
                throw new InvalidOperationException("At least one recipient is required, but none were found.");
            }
            foreach (string to in ToRecipients)
            {
                Mailbox mailbox = ExchangeStore.Open(to);
                if (mailbox != null)
                {
                    mailbox.Inbox.Add((EmailMessage)Copy());
                }
            }
            sender.SentItems.Add((EmailMessage)Copy());
        }

        internal override Item Copy()
        {
            EmailMessage copy = (EmailMessage)base.Copy();
            copy.ToRecipients = new List<string>(ToRecipients);
            return copy;
        }
    }
}
