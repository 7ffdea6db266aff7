/*
 * Sends mail over SMTP and creates calendar events through the Google Data calendar API.
 * MailService fixes four send operations, each reporting success as a bool, and two subclasses
 * implement them. DefaultMailService sends HTML mails and plain-text error reports using server
 * settings from MailSettings. GoogleMailService sends invitations through Gmail SMTP with the
 * account in CalendarInfo. It creates meeting events in that account's calendar.
 * SendMeetingRequest fills the credential fields, then Authenticate finds the calendar and stores
 * its ID and URL; the event is posted to that URL, so this order must hold.
 */
using LibNotifier;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;

namespace MailSystem
{
    public abstract class MailService : Subject
    {
        public abstract bool SendInvitation(Mail mail, LibAppSettings.CalendarInfo calendarInfo, bool isIndividual = true);

        public abstract bool SendMeetingRequest(AppointmentRequestItem item, LibAppSettings.CalendarInfo calendarInfo);

        public abstract bool SendMail(List<Mail> mailList, MailSettings mailSettings);

        public abstract bool SendErrorMail(string errorMessage, MailSettings mailSettings);

    }

    //This class will handle GeneralMails and ErrorMails
    public class DefaultMailService : MailService
    {
        /// <summary>
        /// Each mail gets its own message and SmtpClient, built from the same trimmed settings. The
        /// logo attachment is created once and shared by every message.
        /// </summary>
        public override bool SendMail(List<Mail> mailList, MailSettings mailSettings)
        {
            try
            {
                // Trim throws if a setting is null; the outer catch then returns false before any
                // mail is sent.
                string senderEmailAddress = mailSettings.SenderEmailAddress.Trim();
                string senderPassword = mailSettings.SenderPassword.Trim();
                string outGoingServer = mailSettings.OutgoingServer.Trim();
                int port = mailSettings.Port;
                bool sslEnable = mailSettings.EnableSsl;

                // The logo is read from the directory of the executing assembly, so
                // Welletra-Logo.png must be deployed beside the DLL. If it is missing, no
                // attachment is added and LogoUrl keeps whatever value the caller gave it.
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string logoPath = assemblyFolder + "\\" + "Welletra-Logo.png";
                Attachment attachedLogoImage = null;
                if (File.Exists(logoPath))
                {
                    attachedLogoImage = new Attachment(logoPath);
                    // The ContentId must match the "cid:welletra-logo" written into LogoUrl, or
                    // the img tag will not resolve to the attachment.
                    attachedLogoImage.ContentId = "welletra-logo";
                }
                foreach (Mail mail in mailList)
                {
                    SmtpClient smtp = new SmtpClient(outGoingServer);
                    smtp.Port = port;
                    smtp.Credentials = new NetworkCredential(senderEmailAddress, senderPassword);
                    smtp.EnableSsl = sslEnable;

                    try
                    {
                        MailMessage message = new MailMessage();
                        message.From = new MailAddress(senderEmailAddress);
                        message.Subject = mail.Subject;
                        message.IsBodyHtml = true;
                        if (attachedLogoImage != null)
                        {
                            // LogoUrl must be set before MailFormat runs, because the templates
                            // read it while building the body.
                            mail.LogoUrl = "cid:welletra-logo";
                            // The same Attachment instance is added to every message in the list,
                            // so its stream is rewound for each one.
                            attachedLogoImage.ContentStream.Position = 0;
                            message.Attachments.Add(attachedLogoImage);
                        }
                        // MailFormat builds the HTML body from the Mail, so any LogoUrl set above
                        // is already in place.
                        message.Body = new MailFormat().MailMessage(mail);

                        message.To.Clear();
                        // With a null list the message has no recipients, so Send throws, the
                        // inner catch takes it, and the loop moves on to the next mail.
                        if (mail.ReceiverEmailAddressList != null)
                        {
                            foreach (string address in mail.ReceiverEmailAddressList)
                            {
                                message.To.Add(address);
                            }
                        }
                        smtp.Send(message);
                    }
                    catch (Exception ex)
                    {
                        // This catch keeps one failed mail (bad address, server error) from
                        // stopping the rest of the list.
                        string msg = ex.Message;
                    }

                }
                // True means the loop finished, not that each mail was delivered; only failures
                // before the loop return false.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a plain-text report, since IsBodyHtml stays false, from the configured sender to
        /// that same address. Settings are used as given, without the trimming SendMail applies.
        /// </summary>
        public override bool SendErrorMail(string errorMessage, MailSettings mailSettings)
        {
            try
            {
                string senderEmailAddress = mailSettings.SenderEmailAddress;
                string senderPassword = mailSettings.SenderPassword;
                SmtpClient smtp = new SmtpClient(mailSettings.OutgoingServer);
                smtp.Port = mailSettings.Port;
                smtp.Credentials = new NetworkCredential(senderEmailAddress, senderPassword);
                smtp.EnableSsl = mailSettings.EnableSsl;

                MailMessage message = new MailMessage();
                message.From = new MailAddress(senderEmailAddress);
                // The subject carries the current UTC time, formatted with the current culture.
                message.Subject = "Welletra Error report on " + DateTime.UtcNow.ToString();
                message.Body = "Error generated on client side -" + "\n" + errorMessage;

                message.To.Clear();
                message.To.Add(senderEmailAddress);
                smtp.Send(message);
                return true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                return false;
            }
        }

        public override bool SendInvitation(Mail mail, LibAppSettings.CalendarInfo calendarInfo, bool isIndividual = true)
        {
            return false;
        }

        public override bool SendMeetingRequest(AppointmentRequestItem item, LibAppSettings.CalendarInfo calendarInfo)
        {
            return false;
        }
    }

    // This class can handle Google calendar !!!! //
    public class GoogleMailService : MailService
    {
        #region Member variables
        private const string CALENDARS_URL = "https://www.google.com/calendar/feeds/default/owncalendars/full";
        private const string CALENDAR_TEMPLATE = "https://www.google.com/calendar/feeds/{0}/private/full";

        private string m_CalendarUrl;
        private string m_CalendarId;
        private string m_CalendarName;
        private string m_UserName;
        private string m_Password;
        #endregion

        /// <summary>
        /// Uses fixed Gmail SMTP settings (port 587, SSL) and the account from calendarInfo rather
        /// than a MailSettings object. One message is built, including body and attachments, and
        /// reused for every send below.
        /// </summary>
        public override bool SendInvitation(Mail mail, LibAppSettings.CalendarInfo calendarInfo, bool isIndividual = true)
        {
            try
            {
                SmtpClient smtp = new SmtpClient("smtp.gmail.com");
                smtp.Port = 587;
                smtp.Credentials = new NetworkCredential(calendarInfo.EmailAddress, calendarInfo.Password);
                smtp.EnableSsl = true;

                MailMessage message = new MailMessage();
                message.From = new MailAddress(calendarInfo.EmailAddress);
                message.Subject = mail.Subject;
                message.IsBodyHtml = true;

                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string logoPath = assemblyFolder + "\\" + "Welletra-Logo.png";
                if (File.Exists(logoPath))
                {
                    Attachment attachedLogoImage = new Attachment(logoPath);
                    attachedLogoImage.ContentId = "welletra-logo";
                    // As in SendMail, LogoUrl is set before MailFormat builds the body so the
                    // template can reference the attachment by content ID.
                    mail.LogoUrl = "cid:welletra-logo";
                    message.Attachments.Add(attachedLogoImage);
                }

                message.Body = new MailFormat().MailMessage(mail);

                // mail.Attachment is a file path; if the file cannot be opened, the constructor
                // throws and the method returns false.
                if (!string.IsNullOrEmpty(mail.Attachment))
                {
                    Attachment attachment = new Attachment(mail.Attachment);
                    message.Attachments.Add(attachment);
                }
                // Individual mode sends the same message once per address with only that address
                // in To, so recipients do not see each other. For three addresses that is three
                // sends, versus one send to all three below. If a send fails partway, earlier
                // recipients already have the mail and the method still returns false.
                if (isIndividual)
                {
                    foreach (string address in mail.ReceiverEmailAddressList)
                    {
                        message.To.Clear();
                        message.To.Add(address);
                        smtp.Send(message);
                    }
                }
                else
                {
                    message.To.Clear();
                    foreach (string address in mail.ReceiverEmailAddressList)
                    {
                        message.To.Add(address);
                    }
                    smtp.Send(message);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The email address serves as both login and calendar name, so the event goes to the
        /// calendar whose title equals that address.
        /// </summary>
        public override bool SendMeetingRequest(AppointmentRequestItem item, LibAppSettings.CalendarInfo calendarInfo)
        {
            Google.GData.Calendar.CalendarService service = new Google.GData.Calendar.CalendarService("Welletra");
            m_CalendarName = calendarInfo.EmailAddress;
            m_UserName = calendarInfo.EmailAddress;
            m_Password = calendarInfo.Password;


            try
            {
                if (Authenticate(service))
                {
                    Google.GData.Calendar.EventEntry entry = new Google.GData.Calendar.EventEntry();
                    entry.Title.Text = item.Subject;
                    entry.Content.Content = item.Body;
                    Google.GData.Extensions.Where place = new Google.GData.Extensions.Where();
                    place.ValueString = item.Location;
                    entry.Locations.Add(place);

                    string[] attendees = item.RequiredAttendees.Split(';');
                    for (int i = 0; i < attendees.Length; i++)
                    {
                        string address = attendees[i].Trim();
                        if (!string.IsNullOrEmpty(address))
                        {
                            Google.GData.Extensions.Who attendee = new Google.GData.Extensions.Who();
                            attendee.Rel = address;
                            attendee.Email = address;
                            entry.Participants.Add(attendee);
                        }
                    }

                    // Start and end come straight from the request item; no time-zone conversion
                    // is done here.
                    Google.GData.Extensions.When eventTime = new Google.GData.Extensions.When(item.StartTime, item.EndTime);

                    entry.Times.Add(eventTime);
                    entry.Notifications = true;

                    // m_CalendarUrl was set by SaveCalendarIdAndUrl during Authenticate, which
                    // returned true, so it points at the matched calendar's feed.
                    Uri postUri = new Uri(m_CalendarUrl);
                    // This is a process-wide ServicePointManager setting: from here on, HTTP
                    // requests send their body without waiting for a 100-Continue reply.
                    ServicePointManager.Expect100Continue = false;

                    service.Insert(postUri, entry);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached when no calendar matched the name or any step above threw.
            return false;
        }
        public override bool SendErrorMail(string errorMessage, MailSettings mailSettings)
        {
            return false;
        }

        /// <summary>
        /// Credentials are only set on the service here, so the calendar query below is the first
        /// request that uses them. Any error from it propagates to the catch in SendMeetingRequest.
        /// </summary>
        private bool Authenticate(Google.GData.Calendar.CalendarService service)
        {
            service.setUserCredentials(m_UserName, m_Password);
            return SaveCalendarIdAndUrl(service);
        }

        /// <summary>
        /// Reads the available calendars for the
        /// authenticated user.
        /// </summary>
        /// <param name="service">Authenticated calendar service</param>
        /// <returns>True, if the selected calendar could be found</returns>
        private bool SaveCalendarIdAndUrl(Google.GData.Calendar.CalendarService service)
        {
            // Get all available calendars
            Google.GData.Calendar.CalendarQuery query = new Google.GData.Calendar.CalendarQuery();
            query.Uri = new Uri(CALENDARS_URL);
            Google.GData.Calendar.CalendarFeed resultFeed = service.Query(query);
            foreach (Google.GData.Calendar.CalendarEntry entry in resultFeed.Entries)
            {
                // Matches on the exact calendar title, and the first matching entry wins.
                if (entry.Title.Text == m_CalendarName)
                {
                    // The ID is the tail of the entry's ID URI from a fixed offset.
                    // CALENDAR_TEMPLATE turns it into the feed URL that events are posted to.
                    m_CalendarId = entry.Id.AbsoluteUri.Substring(55);
                    m_CalendarUrl = string.Format(CALENDAR_TEMPLATE, m_CalendarId);
                    return true;
                }
            }
            // With no match, m_CalendarId and m_CalendarUrl keep any values from an earlier call
            // on this instance.
            return false;
        }

        /// <summary>
        /// Returns the ID from the latest successful lookup; on an instance where none has
        /// succeeded, it is null.
        /// </summary>
        public string GetCalendarId()
        {
            return m_CalendarId;
        }

        public override bool SendMail(List<Mail> mailList, MailSettings mailSettings)
        {
            return false;
        }
    }
}
