/*
 * Sends invitation mails and meeting requests through Exchange Web Services (EWS), finding a
 * working server and login by trial. Each public send method calls a CheckAuth method. When
 * calendarInfo has no saved AuthServerName, that method tries Autodiscover first and then the
 * configured ServerName by hand. When a saved name exists, it tries that name by hand first and
 * Autodiscover second. On success the host that worked is copied into calendarInfo.AuthServerName,
 * so later calls start with the manual path. Results travel in the private ConnectionResponse, and
 * exceptions raised while connecting or sending are caught and turned into a false result.
 */
using LibAppSettings;
using LibNotifier;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace MailSystem
{
    /// <summary>
    /// SendErrorMail and SendMail here return false without contacting any server, so only
    /// invitations and meeting requests go out through this class.
    /// </summary>
    public class ExchangeServerMailService : MailService
    {
        /// <summary>
        /// Returns true only when some server and credential combination actually sent the mail.
        /// Only on success is the server that worked written back to calendarInfo.AuthServerName;
        /// on failure the stored name is left as it was.
        /// </summary>
        public override bool SendInvitation(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndividual = true)
        {
            ConnectionResponse connectionResponse = CheckAuthForSendInvitation(mail, calendarInfo, isIndividual);
            if (connectionResponse.isSuccess)
            {
                calendarInfo.AuthServerName = connectionResponse.AuthServer;
            }
            return connectionResponse.isSuccess;
        }

        /// <summary>
        /// Builds and sends one EWS message to the given recipients. Any exception returns false
        /// with no detail. Because sending is the only check of the connection, this false is what
        /// tells the CheckAuth methods that a server or login did not work.
        /// </summary>
        private bool SendInvitation(ExchangeService exchangeService, LibNotifier.Mail mail, List<string> recipients)
        {
            try
            {

                EmailMessage emailMsg = new EmailMessage(exchangeService);
                emailMsg.Subject = mail.Subject;

                // The logo file is looked up next to the executing assembly and joined with a
                // backslash, so the path follows Windows conventions.
                string curPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string file = curPath + "\\Welletra-Logo.png";
                //embed logo
                if(System.IO.File.Exists(file))
                {
                    FileAttachment attachment = emailMsg.Attachments.AddFileAttachment(file);
                    attachment.ContentId = "welletra-logo";
                    mail.LogoUrl = "cid:welletra-logo";
                }

                emailMsg.Body = new MailFormat().MailMessage(mail);
                emailMsg.Body.BodyType = BodyType.HTML;

                // mail.Attachment is treated as a file path. If the file cannot be read, the
                // exception reaches the catch below and the send counts as failed.
                if (!String.IsNullOrEmpty(mail.Attachment))
                {
                    emailMsg.Attachments.AddFileAttachment(mail.Attachment);
        
                }
                // Null or empty entries are skipped instead of being added as recipients.
                foreach (string to in recipients)
                {
                    if(!String.IsNullOrEmpty(to))
                        emailMsg.ToRecipients.Add(to);
                }
                // Server-side rejections, such as bad credentials or an unreachable host, surface
                // here as exceptions.
                emailMsg.SendAndSaveCopy();
             
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        #region SendInvitation
        private ConnectionResponse CheckAuthForSendInvitation(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndividual)
        {
            ConnectionResponse response = new ConnectionResponse();
            bool authServerIsExisted = !String.IsNullOrEmpty(calendarInfo.AuthServerName);
            string server = "";
            if (authServerIsExisted)
                server = calendarInfo.AuthServerName;
            else
                server = calendarInfo.ServerName;

            if (!authServerIsExisted)
            {

                response = CheckSendInvitationWithAutoDiscover(mail, calendarInfo,isIndividual, server);
                if (response.isSuccess)
                {
                    return response;
                }
                else
                {
                    response = CheckSendInvitationManual(mail, calendarInfo, isIndividual, server);
                    // AuthServer is set here whether or not the manual attempt succeeded; the
                    // public caller copies it only when isSuccess is true.
                    response.AuthServer = server;
                    return response;
                }
            }
            else
            {
                response = CheckSendInvitationManual(mail, calendarInfo, isIndividual, server);
                if (response.isSuccess)
                {
                    response.AuthServer = server;
                    return response;
                }
                else
                {
                    response = CheckSendInvitationWithAutoDiscover(mail, calendarInfo, isIndividual, server);
                    return response;
                }
            }
        }

        /// <summary>
        /// Uses the email address and password to let Autodiscover locate the EWS endpoint.
        /// Redirects are accepted only to absolute https URLs. On success, only the host of the
        /// discovered URL is reported as AuthServer, so a later manual attempt rebuilds the
        /// /EWS/Exchange.asmx path from it.
        /// </summary>
        private ConnectionResponse CheckSendInvitationWithAutoDiscover(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndividual, string serverName)
        {
            string serverDiscover = "";
            ConnectionResponse response = new ConnectionResponse();
            ExchangeService autoDiscoverService = null;
            bool autodiscoverSuccess = false;
            try
            {
                // ServicePointManager's callback is process-wide, so this assignment governs
                // certificate checks for every ServicePointManager-based HTTPS connection in the
                // process, not only this service.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
                autoDiscoverService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                try
                {
                    autoDiscoverService.Credentials = new WebCredentials(calendarInfo.EmailAddress, calendarInfo.Password);
                    autoDiscoverService.AutodiscoverUrl(calendarInfo.EmailAddress, RedirectionUrlValidationCallback);
                    // Reached only when AutodiscoverUrl returned without throwing, so Url is set
                    // at this point.
                    serverDiscover = autoDiscoverService.Url.Host;
                    autodiscoverSuccess = true;
                }
                catch (Exception ex)
                {
                    response.Message = ex.Message;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }

            if (autodiscoverSuccess)
            {
                // The response from the actual send replaces the one that may hold an exception
                // message, and the discovered host is attached afterwards.
                response = CheckSendInvitation(mail, isIndividual, autoDiscoverService);
                response.AuthServer = serverDiscover;
            }
            else
                response.isSuccess = false;

            return response;
        }

        /// <summary>
        /// Carries one attempt's outcome. isSuccess marks a completed send, Message holds a caught
        /// exception's text where one was recorded, and AuthServer holds the host to remember.
        /// </summary>
        private class ConnectionResponse

        {
            public bool isSuccess { get; set; }
            public string Message { get; set; }
            public string AuthServer { get; set; }
        }

        private ConnectionResponse CheckSendInvitationManual(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndividual, string serverName)
        {
            ConnectionResponse response = new ConnectionResponse();
            try
            {
                // An address without '@' yields a single element, so the whole address becomes the
                // username. A null address throws and is caught below.
                string[] emails = calendarInfo.EmailAddress.Split('@');
                string username = emails[0];
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
                ExchangeService ewsService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                ewsService.Credentials = new NetworkCredential(username, calendarInfo.Password);
                string mailServerAddress = String.Format(@"https://{0}/EWS/Exchange.asmx", serverName);
                ewsService.Url = new Uri(mailServerAddress);
                // CheckSendInvitation returns a new object that replaces this one, so the server
                // name the caller finally sees is the one set in CheckAuthForSendInvitation.
                response.AuthServer = serverName;

                // Sending doubles as the login test. An individual run that fails partway is
                // repeated from the first recipient with the second credentials.
                response = CheckSendInvitation(mail, isIndividual, ewsService);
                if (response.isSuccess)
                    return response;

                ewsService.Credentials = new NetworkCredential(calendarInfo.EmailAddress, calendarInfo.Password);

                response = CheckSendInvitation(mail, isIndividual, ewsService);

                return response;
            }
            catch (Exception ex)
            {
                response.isSuccess = false;
                response.Message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// In individual mode, sends one message per recipient and stops at the first failure.
        /// Example: for [a, b, c] where b fails, a is sent, c is never attempted, and isSuccess is
        /// false. Otherwise it sends one message to all recipients. A null recipient list throws
        /// inside the try blocks, and isSuccess stays false.
        /// </summary>
        private ConnectionResponse CheckSendInvitation(LibNotifier.Mail mail, bool isIndividual, ExchangeService exchangeService)
        {
            ConnectionResponse response = new ConnectionResponse();
            response.isSuccess = false;
            if (exchangeService != null)
            {
                try
                {
                    //excute send mail
                    bool result = false;
                    try
                    {
                        if (exchangeService != null)
                        {
                            List<string> recipients = mail.ReceiverEmailAddressList;
                            if (isIndividual)
                            {
                                foreach (string to in recipients)
                                {
                                    List<string> singleRecipient = new List<string>();
                                    singleRecipient.Add(to);
                                    bool sendResult = SendInvitation(exchangeService, mail, singleRecipient);
                                    if (sendResult)
                                        result = true;
                                    else
                                    {
                                        result = false;
                                        break;
                                    }
                                }
                                // With an empty recipient list the loop never runs, result stays
                                // false, and the call counts as failed.
                                response.isSuccess = result;
                            }
                            else
                            {
                                response.isSuccess = SendInvitation(exchangeService, mail, recipients);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                catch
                {

                }
            }

            return response;

        }
        #endregion

        #region SendMeetingRequest
        /// <summary>
        /// Same flow as SendInvitation, but for a calendar appointment; the working server is saved
        /// to calendarInfo.AuthServerName only on success.
        /// </summary>
        public override bool SendMeetingRequest(AppointmentRequestItem item, CalendarInfo calendarInfo)
        {
            ConnectionResponse connectionResponse = CheckAuthForSendMeeting(item, calendarInfo);
            if (connectionResponse.isSuccess)
            {
                calendarInfo.AuthServerName = connectionResponse.AuthServer;
            }
            return connectionResponse.isSuccess;
        }
        #endregion

        /// <summary>
        /// Returns false without sending anything.
        /// </summary>
        public override bool SendErrorMail(string errorMessage, MailSettings mailSettings)
        {
            return false;
        }

        #region SendMeetingRequest
        /// <summary>
        /// Same server order as CheckAuthForSendInvitation: Autodiscover first when no server is
        /// saved, otherwise the saved server by hand first. Each path falls back to the other.
        /// </summary>
        private ConnectionResponse CheckAuthForSendMeeting(AppointmentRequestItem item, CalendarInfo calendarInfo)
        {

            ConnectionResponse response = new ConnectionResponse();
            bool authServerIsExisted = !String.IsNullOrEmpty(calendarInfo.AuthServerName);
            string server = "";
            if (authServerIsExisted)
                server = calendarInfo.AuthServerName;
            else
                server = calendarInfo.ServerName;

            if (!authServerIsExisted)
            {

                response = CheckSendMeetingWithAutoDiscover(item, calendarInfo, server);
                if (response.isSuccess)
                {
                    return response;
                }
                else
                {
                    response = CheckSendMeetingManual(item, calendarInfo, server);
                    response.AuthServer = server;
                    return response;
                }
            }
            else
            {
                response = CheckSendMeetingManual(item, calendarInfo, server);
                if (response.isSuccess)
                {
                    response.AuthServer = server;
                    return response;
                }
                else
                {
                    response = CheckSendMeetingWithAutoDiscover(item, calendarInfo, server);
                    return response;
                }
            }
        }

        /// <summary>
        /// Mirrors CheckSendInvitationWithAutoDiscover. On success, the discovered host replaces
        /// the AuthServer of the response returned by CheckSendMeeting.
        /// </summary>
        private ConnectionResponse CheckSendMeetingWithAutoDiscover(AppointmentRequestItem item, CalendarInfo calendarInfo, string serverName)
        {
            string serverDiscover = "";
            ConnectionResponse response = new ConnectionResponse();
            ExchangeService autoDiscoverService = null;
            bool autodiscoverSuccess = false;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
                autoDiscoverService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                try
                {
                    autoDiscoverService.Credentials = new WebCredentials(calendarInfo.EmailAddress, calendarInfo.Password);
                    autoDiscoverService.AutodiscoverUrl(calendarInfo.EmailAddress, RedirectionUrlValidationCallback);
                    serverDiscover = autoDiscoverService.Url.Host;
                    autodiscoverSuccess = true;
                }
                catch (Exception ex)
                {
                    response.Message = ex.Message;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
            }

            if (autodiscoverSuccess)
            {
                response = CheckSendMeeting(item, autoDiscoverService);
                response.AuthServer = serverDiscover;
            }
            else
                response.isSuccess = false;

            return response;
        }

        private ConnectionResponse CheckSendMeetingManual(AppointmentRequestItem item, CalendarInfo calendarInfo, string serverName)
        {
            ConnectionResponse response = new ConnectionResponse();
            try
            {
                string[] emails = calendarInfo.EmailAddress.Split('@');
                string username = emails[0];
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallback;
                ExchangeService ewsService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                ewsService.Credentials = new NetworkCredential(username, calendarInfo.Password);
                string mailServerAddress = String.Format(@"https://{0}/EWS/Exchange.asmx", serverName);
                ewsService.Url = new Uri(mailServerAddress);
                response.AuthServer = serverName;

               
                response = CheckSendMeeting(item, ewsService);
                if (response.isSuccess)
                    return response;

                ewsService.Credentials = new NetworkCredential(calendarInfo.EmailAddress, calendarInfo.Password);

                response = CheckSendMeeting(item, ewsService);

                return response;
            }
            catch (Exception ex)
            {
                response.isSuccess = false;
                response.Message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Works in two steps. Save with SendToNone first stores the appointment without notifying
        /// anyone. Attendees are then added, and Update with SendToAllAndSaveCopy sends the
        /// invitations. If a later step throws, the appointment already saved is not removed, and
        /// false is returned.
        /// </summary>
        private ConnectionResponse CheckSendMeeting(AppointmentRequestItem item, ExchangeService exchangeService)
        {
            ConnectionResponse response = new ConnectionResponse();
            response.isSuccess = false;
            if (exchangeService != null)
            {
                try
                {

                    Microsoft.Exchange.WebServices.Data.Appointment appointment = new Microsoft.Exchange.WebServices.Data.Appointment(exchangeService);
                    appointment.Subject = item.Subject;
                    appointment.Body = item.Body;
                    appointment.Location = item.Location;
                    appointment.Start = item.StartTime;
                    appointment.End = item.EndTime;
                    appointment.IsReminderSet = item.ReminderSet;
                    appointment.ReminderMinutesBeforeStart = item.ReminderMinutesBeforeStart;
                    // Any importance other than High or Low maps to Normal.
                    appointment.Importance = item.Importance == AppointmentImportance.High ? Importance.High : (item.Importance == AppointmentImportance.Low ? Importance.Low : Importance.Normal);

                    //attachment
                    if (!String.IsNullOrEmpty(item.AttachmentPath))
                    {
                        appointment.Attachments.AddFileAttachment(item.AttachmentPath);
    
                    }

                    appointment.Save(SendInvitationsMode.SendToNone);
                    string[] recipients = item.RequiredAttendees.Split(';');
                    foreach (string to in recipients)
                    {
                        string address = to.Trim();
                        if (!String.IsNullOrEmpty(address))
                        {
                            appointment.RequiredAttendees.Add(address);
                        }
                    }
                    // AlwaysOverwrite makes the update replace the server copy without a
                    // change-key conflict check.
                    appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
                    response.isSuccess = true;
                }
                catch
                {

                }
            }

            return response;

        }


        #region Custom
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            Uri redirectionUri;
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri)
                && redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Returns true only when SslPolicyErrors is None, meaning the chain validated and the name
        /// matched.
        /// </summary>
        private bool CertificateValidationCallback(object sender,
System.Security.Cryptography.X509Certificates.X509Certificate certificate,
X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            // Any other error, a self-signed certificate or a name mismatch among them, is refused.
            return false;
        } 
        #endregion
        #endregion

        /// <summary>
        /// Returns false without sending anything.
        /// </summary>
        public override bool SendMail(List<LibNotifier.Mail> mailList, MailSettings mailSettings)
        {
            return false;
        }

    }
}
