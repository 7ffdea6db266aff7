/*
 * Drives a locally installed Outlook through COM interop to send invitation mails and meeting
 * requests from one chosen Outlook account, and to list the accounts' SMTP addresses. Each public
 * operation first obtains an Application from RetryCreateOutlookInstance. That method makes up to
 * 20 attempts and logs on with the current profile. The operation then picks the account whose
 * SMTP address matches calendarInfo.EmailAddress, and nothing is sent when no account matches.
 * Each Send call is retried once after a 100 ms pause, and exceptions end the operation with
 * false.
 */
using LibAppSettings;
using LibNotifier;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace MailSystem
{
    /// <summary>
    /// SendErrorMail and SendMail here return false without sending; only invitations and meeting
    /// requests are sent through Outlook.
    /// </summary>
    public class OutlookMailService : MailService
    {

        /// <summary>
        /// Tries the ProgID first and falls back to the fixed CLSID only when the first attempt
        /// throws. If GetTypeFromProgID returns null, CreateInstance throws and the fallback runs.
        /// If the object is not an Application, the "as" cast yields null without throwing, so no
        /// fallback happens. Returns null when both attempts fail.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application CreateOutlookInstance()
        {
            Microsoft.Office.Interop.Outlook.Application outlookInst = null;
            try
            {
                outlookInst = Activator.CreateInstance(System.Type.GetTypeFromProgID("Outlook.Application")) as Microsoft.Office.Interop.Outlook.Application;

            }
            catch
            {
                try
                {
                    outlookInst = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(System.Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                }
                catch
                {
                }
            }
            return outlookInst;
        }

        /// <summary>
        /// Makes up to 20 creation attempts and sleeps 2000 ms after each failed one, including the
        /// last. The calling thread can therefore block for about 40 seconds before null is
        /// returned.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Application RetryCreateOutlookInstance()
        {
            Microsoft.Office.Interop.Outlook.Application outlookInst = null;

            int retryCount = 0;
            while (retryCount < 20)
            {

                outlookInst = CreateOutlookInstance();
                retryCount++;
                if (outlookInst != null)
                    break;
                try
                {

                    Thread.Sleep(2000);

                }
                catch
                {

                }
            }
            // Logs on only when a current profile name exists. Logon errors are swallowed, so the
            // instance is returned even if logon failed.
            if (outlookInst != null)// Login to outlook application
            {
                try
                {
                    Microsoft.Office.Interop.Outlook.NameSpace namespaceMAPI = outlookInst.GetNamespace("MAPI");
                    string profileName = namespaceMAPI.CurrentProfileName;
                    if (!String.IsNullOrEmpty(profileName))
                        namespaceMAPI.Logon(profileName, "", System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    namespaceMAPI = null;
                }
                catch (System.Exception)
                {

                }
            }
            return outlookInst;
        }

        /// <summary>
        /// Returns true only when a matching account was found and every Send call completed.
        /// Without a matching account, nothing is sent and false is returned.
        /// </summary>
        public override bool SendInvitation(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndividual=true)
        {
            Microsoft.Office.Interop.Outlook.Application outlookInst = RetryCreateOutlookInstance();

            if (outlookInst == null)
                return false;
            try
            {
                
                Microsoft.Office.Interop.Outlook.Account outlookAccount = FindAccountByAddress(outlookInst, calendarInfo.EmailAddress);

                //embed logo
                string curPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string file = curPath + "\\Welletra-Logo.png";

                if (outlookAccount != null)
                {
                    // Individual mode builds a new MailItem per address, so each recipient gets a
                    // separately formatted body with its own embedded logo.
                    if (isIndividual)
                    {
                        List<string> mailAddresses = mail.ReceiverEmailAddressList;
                        foreach (string address in mailAddresses)
                        {
                            MailItem mailItem = (MailItem)outlookInst.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                            mailItem.SendUsingAccount = outlookAccount;
                            //embed logo
                            if (File.Exists(file))
                            { 
                                try
                                {
                                    // Errors while embedding are ignored. In that case the body is
                                    // built with whatever LogoUrl the mail already carried.
                                    Microsoft.Office.Interop.Outlook.Attachment attachment = mailItem.Attachments.Add(file, Microsoft.Office.Interop.Outlook.OlAttachmentType.olEmbeddeditem, null, "Some image display name");
                                    string PR_ATTACH_CONTENT_ID = "welletra.png";
                                    attachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", PR_ATTACH_CONTENT_ID);
                                    mail.LogoUrl = string.Format("cid:{0}", PR_ATTACH_CONTENT_ID);
                                }
                                catch
                                {

                                }

                            }
                            mailItem.HTMLBody = new MailFormat().MailMessage(mail);

                            

                            if (!String.IsNullOrEmpty(mail.Attachment))
                            {
                                string displayName = "Attachment";
                                // The position is one past the length of the plain-text Body. For
                                // example, a 250-character body places the attachment at 251,
                                // after the text.
                                int attachmentPosition = mailItem.Body.Length + 1;
                                int olByValue = 1;

                                mailItem.Attachments.Add(mail.Attachment, olByValue, attachmentPosition, displayName);
                            }
                            mailItem.Subject = mail.Subject;
                            Recipients recipients = mailItem.Recipients;
                            Recipient recipient = recipients.Add(address);
                            // The result of Resolve is not checked, so an address that fails to
                            // resolve still stays on the item.
                            recipient.Resolve();
                            System.Threading.Thread.Sleep(100);
                            try
                            {
                                // If this second attempt also throws, the exception reaches the
                                // outer catch and the loop stops. Recipients handled earlier have
                                // already been sent their mail, yet the method returns false.
                                mailItem.Send();
                            }
                            catch
                            {
                                System.Threading.Thread.Sleep(100);
                                mailItem.Send();

                            }

                            recipient = null;
                            recipients = null;
                            mailItem = null;
                        }
                    }
                    else
                    {
                        // Group mode uses mail.Body as the HTML body unchanged. No MailFormat
                        // formatting is applied and no logo is embedded.
                        MailItem mailItem = (MailItem)outlookInst.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                        mailItem.HTMLBody = mail.Body;
                        mailItem.SendUsingAccount = outlookAccount;

                        if (!String.IsNullOrEmpty(mail.Attachment))
                        {
                            string displayName = "Attachment";
                            int attachmentPosition = mailItem.Body.Length + 1;
                            int olByValue = 1;

                            mailItem.Attachments.Add(mail.Attachment, olByValue, attachmentPosition, displayName);
                        }

                        mailItem.Subject = mail.Subject;
                        Recipients recipients = mailItem.Recipients;
                        List<string> mailRecipients = mail.ReceiverEmailAddressList;
                        Recipient recipient = null;
                        // Every address goes onto the same item, and Resolve results are ignored
                        // as in individual mode. With an empty list the item has no recipients,
                        // and Send is still attempted.
                        foreach (string address in mailRecipients)
                        {
                            recipient = recipients.Add(address);
                            recipient.Resolve();
                        }
                        System.Threading.Thread.Sleep(100);
                        try
                        {
                            mailItem.Send();
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(100);
                            mailItem.Send();

                        }
                        recipient = null;
                        recipients = null;
                        mailItem = null;
                    }

                   
                    outlookInst = null;
                    return true;

                }
            }
            catch (System.Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Creates the appointment item before looking up the account; when no account matches,
        /// false is returned without saving or sending it.
        /// </summary>
        public override bool SendMeetingRequest(AppointmentRequestItem appointmentRequestItem, CalendarInfo calendarInfo)
        {
            Microsoft.Office.Interop.Outlook.Application outlookInst = RetryCreateOutlookInstance();

            if (outlookInst == null)
                return false;
     
            try
            {
                AppointmentItem appointmentItem = (AppointmentItem)outlookInst.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);
                Microsoft.Office.Interop.Outlook.Account outlookAccount = FindAccountByAddress(outlookInst, calendarInfo.EmailAddress);

                if (outlookAccount == null)
                    return false;

                appointmentItem.SendUsingAccount = outlookAccount;
                appointmentItem.Subject = appointmentRequestItem.Subject;
                appointmentItem.Body = appointmentRequestItem.Body;
                appointmentItem.Location = appointmentRequestItem.Location;
                appointmentItem.Start = appointmentRequestItem.StartTime;
                appointmentItem.End = appointmentRequestItem.EndTime;
                appointmentItem.ReminderSet = appointmentRequestItem.ReminderSet;
                appointmentItem.ReminderMinutesBeforeStart = appointmentRequestItem.ReminderMinutesBeforeStart;
                // Any importance other than High or Low maps to olImportanceNormal.
                appointmentItem.Importance = appointmentRequestItem.Importance == AppointmentImportance.High ? OlImportance.olImportanceHigh : (appointmentRequestItem.Importance == AppointmentImportance.Low ? OlImportance.olImportanceLow : OlImportance.olImportanceNormal);
                // Setting olMeeting turns the appointment into a meeting request, so Send delivers
                // invitations to the attendees.
                appointmentItem.MeetingStatus = Microsoft.Office.Interop.Outlook.OlMeetingStatus.olMeeting;
                //attachment
                if (!String.IsNullOrEmpty(appointmentRequestItem.AttachmentPath))
                {
                    string displayName = "Attachment";
                    // A position of 0 is passed here, unlike the mail path, which places
                    // attachments after the body text.
                    int attachmentPosition = 0;
                    int olByValue = 1;

                    appointmentItem.Attachments.Add(appointmentRequestItem.AttachmentPath, olByValue, attachmentPosition, displayName);
                }

                // The attendee string is handed to Outlook as is; no splitting or trimming happens
                // here.
                appointmentItem.RequiredAttendees = appointmentRequestItem.RequiredAttendees; 
                // The item is saved before sending. If both Send attempts fail, the saved item
                // remains and false is returned.
                appointmentItem.Save();
                try
                {
                    System.Threading.Thread.Sleep(100);
                    appointmentItem.Send();
                }
                catch
                {
                    System.Threading.Thread.Sleep(100);
                    appointmentItem.Send();
                   
                }
                appointmentItem = null;
                outlookInst = null;
                return true;
            }
            catch
            {
            }
            return false;
        }
        

        public override bool SendErrorMail(string errorMessage, MailSettings mailSettings)
        {
            return false;
        }

        /// <summary>
        /// Collects the SMTP address of each account in the current session. An exception stops the
        /// loop and returns the addresses gathered so far, and an unavailable Outlook yields an
        /// empty list.
        /// </summary>
        public List<string> GetAccountList()
        {
            List<string> result = new List<string>();
            Microsoft.Office.Interop.Outlook.Application outlookInst = RetryCreateOutlookInstance();

            if (outlookInst == null)
                return result;
            try
            {
                Accounts outlookAccounts = outlookInst.Session.Accounts;
                foreach (Microsoft.Office.Interop.Outlook.Account account in outlookAccounts)
                {
                    string smtpAddress = account.SmtpAddress;
                    result.Add(smtpAddress);
                }
            }
            catch (System.Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Returns the first account whose SmtpAddress equals emailAddress ignoring case, or null
        /// when none matches or enumeration throws. String.Compare treats two nulls as equal, so a
        /// null emailAddress matches an account with a null SmtpAddress.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Account FindAccountByAddress(Microsoft.Office.Interop.Outlook.Application outlookApp, string emailAddress)
        {
            Microsoft.Office.Interop.Outlook.Account result = null;
            if (outlookApp == null)
                return result;


            try
            {
                Accounts outlookAccounts = outlookApp.Session.Accounts;
                foreach (Microsoft.Office.Interop.Outlook.Account account in outlookAccounts)
                {
                    string smtpAddress = account.SmtpAddress;
                    if (String.Compare(emailAddress, smtpAddress, true) == 0)
                    {
                        result = account;
                        break;
                    }
                }
            }
            catch (System.Exception)
            {

            }
            return result;
        }

        /// <summary>
        /// Returns false without sending anything.
        /// </summary>
        public override bool SendMail(List<LibNotifier.Mail> mailList, MailSettings mailSettings)
        {
            return false;
        }
    }
}
