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
    public class ExchangeServerMailService : MailService
    {
        public override bool SendInvitation(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndividual = true)
        {
            ConnectionResponse conRespone = new ConnectionResponse();
            conRespone = CheckAuthForSendInvitation(mail, calendarInfo, isIndividual);
            if (conRespone.isSuccess)
            {
                calendarInfo.AuthServerName = conRespone.AuthServer;
            }
            return conRespone.isSuccess;
        }

        private bool SendInvitation(ExchangeService exchangeService, LibNotifier.Mail mail, List<string> receipents)
        {
            try
            {

                EmailMessage emailMsg = new EmailMessage(exchangeService);
                emailMsg.Subject = mail.Subject;

                string s = "";
                MailFormat f = new MailFormat();

                string curPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string file = curPath + "\\Welletra-Logo.png";
                //embed logo
                if(System.IO.File.Exists(file))
                {
                    FileAttachment attachment = emailMsg.Attachments.AddFileAttachment(file);
                    attachment.ContentId = "welletra-logo";
                    mail.LogoUrl = "cid:welletra-logo";
                }

                s = f.MailMessage(mail);
                emailMsg.Body = s;
                emailMsg.Body.BodyType = BodyType.HTML;

                if (!String.IsNullOrEmpty(mail.Attachment))
                {
                    emailMsg.Attachments.AddFileAttachment(mail.Attachment);
        
                }
                foreach (string to in receipents)
                {
                    if(!String.IsNullOrEmpty(to))
                        emailMsg.ToRecipients.Add(to);
                }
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
            ConnectionResponse respone = new ConnectionResponse();
            bool authServerIsExisted = !String.IsNullOrEmpty(calendarInfo.AuthServerName);
            string server = "";
            if (authServerIsExisted)
                server = calendarInfo.AuthServerName;
            else
                server = calendarInfo.ServerName;

            if (!authServerIsExisted)
            {

                respone = CheckSendInvitationWithAutoDiscover(mail, calendarInfo,isIndividual, server);
                if (respone.isSuccess)
                {
                    return respone;
                }
                else
                {
                    respone = CheckSendInvitationManual(mail, calendarInfo, isIndividual, server);
                    respone.AuthServer = server;
                    return respone;
                }
            }
            else
            {
                respone = CheckSendInvitationManual(mail, calendarInfo, isIndividual, server);
                if (respone.isSuccess)
                {
                    respone.AuthServer = server;
                    return respone;
                }
                else
                {
                    respone = CheckSendInvitationWithAutoDiscover(mail, calendarInfo, isIndividual, server);
                    return respone;
                }
            }
        }

        private ConnectionResponse CheckSendInvitationWithAutoDiscover(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndivisual, string serverName)
        {
            string serverDiscover = "";
            ConnectionResponse respone = new ConnectionResponse();
            ExchangeService autoDiscoverService = null;
            bool autodiscoverSuccess = false;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new
               System.Net.Security.RemoteCertificateValidationCallback(
               CertificateValidationCallback);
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
                    respone.Message = ex.Message;
                }
            }
            catch (Exception ex)
            {
                respone.Message = ex.Message;
            }

            if (autodiscoverSuccess)
            {
                respone = CheckSendInvitation(mail, isIndivisual, autoDiscoverService);
                respone.AuthServer = serverDiscover;
            }
            else
                respone.isSuccess = false;

            return respone;
        }

        private class ConnectionResponse

        {
            public bool isSuccess { get; set; }
            public string Message { get; set; }
            public string AuthServer { get; set; }
        }

        private ConnectionResponse CheckSendInvitationManual(LibNotifier.Mail mail, CalendarInfo calendarInfo, bool isIndivisual, string serverName)
        {
            ConnectionResponse respone = new ConnectionResponse();
            try
            {
                string[] emails = calendarInfo.EmailAddress.Split('@');
                string username = emails[0];
                ExchangeService ewsService = null;
                ServicePointManager.ServerCertificateValidationCallback = new
               System.Net.Security.RemoteCertificateValidationCallback(
               CertificateValidationCallback);
                ewsService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                ewsService.Credentials = new NetworkCredential(username, calendarInfo.Password);
                string mailServerAddress = String.Format(@"https://{0}/EWS/Exchange.asmx", serverName);
                ewsService.Url = new Uri(mailServerAddress);
                respone.AuthServer = serverName;

                respone = CheckSendInvitation(mail, isIndivisual, ewsService);
                if (respone.isSuccess)
                    return respone;

                ewsService.Credentials = new NetworkCredential(calendarInfo.EmailAddress, calendarInfo.Password);

                respone = CheckSendInvitation(mail, isIndivisual, ewsService);

                return respone;
            }
            catch (Exception ex)
            {
                respone.isSuccess = false;
                respone.Message = ex.Message;
                return respone;
            }
        }

        private ConnectionResponse CheckSendInvitation(LibNotifier.Mail mail, bool isIndividual, ExchangeService exchangeService)
        {
            ConnectionResponse respone = new ConnectionResponse();
            respone.isSuccess = false;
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
                            List<string> receipents = mail.ReceiverEmailAddressList;
                            if (isIndividual)
                            {
                                foreach (string to in receipents)
                                {
                                    List<string> sigleReceipent = new List<string>();
                                    sigleReceipent.Add(to);
                                    bool sendResult = SendInvitation(exchangeService, mail, sigleReceipent);
                                    if (sendResult)
                                        result = true;
                                    else
                                    {
                                        result = false;
                                        break;
                                    }
                                }
                                respone.isSuccess = result;
                            }
                            else
                            {
                                respone.isSuccess = SendInvitation(exchangeService, mail, receipents);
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

            return respone;

        }
        #endregion

        #region SendMeetingRequest
        public override bool SendMeetingRequest(AppointmentRequestItem item, CalendarInfo calendarInfo)
        {
            ConnectionResponse conRespone = new ConnectionResponse();
            conRespone = CheckAuthForSendMeeting(item, calendarInfo);
            if (conRespone.isSuccess)
            {
                calendarInfo.AuthServerName = conRespone.AuthServer;
            }
            return conRespone.isSuccess;
        }
        #endregion

        public override bool SendErrorMail(string errorMessage, MailSettings mailSettings)
        {
            return false;
        }

        #region SendMeetingRequest
        private ConnectionResponse CheckAuthForSendMeeting(AppointmentRequestItem item, CalendarInfo calendarInfo)
        {

            ConnectionResponse respone = new ConnectionResponse();
            bool authServerIsExisted = !String.IsNullOrEmpty(calendarInfo.AuthServerName);
            string server = "";
            if (authServerIsExisted)
                server = calendarInfo.AuthServerName;
            else
                server = calendarInfo.ServerName;

            if (!authServerIsExisted)
            {

                respone = CheckSendMeetingWithAutoDiscover(item, calendarInfo, server);
                if (respone.isSuccess)
                {
                    return respone;
                }
                else
                {
                    respone = CheckSendMeetingManual(item, calendarInfo, server);
                    respone.AuthServer = server;
                    return respone;
                }
            }
            else
            {
                respone = CheckSendMeetingManual(item, calendarInfo, server);
                if (respone.isSuccess)
                {
                    respone.AuthServer = server;
                    return respone;
                }
                else
                {
                    respone = CheckSendMeetingWithAutoDiscover(item, calendarInfo, server);
                    return respone;
                }
            }
        }

        private ConnectionResponse CheckSendMeetingWithAutoDiscover(AppointmentRequestItem item, CalendarInfo calendarInfo, string serverName)
        {
            string serverDiscover = "";
            ConnectionResponse respone = new ConnectionResponse();
            ExchangeService autoDiscoverService = null;
            bool autodiscoverSuccess = false;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new
               System.Net.Security.RemoteCertificateValidationCallback(
               CertificateValidationCallback);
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
                    respone.Message = ex.Message;
                }
            }
            catch (Exception ex)
            {
                respone.Message = ex.Message;
            }

            if (autodiscoverSuccess)
            {
                respone = CheckSendMeeting(item, autoDiscoverService);
                respone.AuthServer = serverDiscover;
            }
            else
                respone.isSuccess = false;

            return respone;
        }

        private ConnectionResponse CheckSendMeetingManual(AppointmentRequestItem item, CalendarInfo calendarInfo, string serverName)
        {
            ConnectionResponse respone = new ConnectionResponse();
            try
            {
                string[] emails = calendarInfo.EmailAddress.Split('@');
                string username = emails[0];
                ExchangeService ewsService = null;
                ServicePointManager.ServerCertificateValidationCallback = new
               System.Net.Security.RemoteCertificateValidationCallback(
               CertificateValidationCallback);
                ewsService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                ewsService.Credentials = new NetworkCredential(username, calendarInfo.Password);
                string mailServerAddress = String.Format(@"https://{0}/EWS/Exchange.asmx", serverName);
                ewsService.Url = new Uri(mailServerAddress);
                respone.AuthServer = serverName;

               
                respone = CheckSendMeeting(item, ewsService);
                if (respone.isSuccess)
                    return respone;

                ewsService.Credentials = new NetworkCredential(calendarInfo.EmailAddress, calendarInfo.Password);

                respone = CheckSendMeeting(item, ewsService);

                return respone;
            }
            catch (Exception ex)
            {
                respone.isSuccess = false;
                respone.Message = ex.Message;
                return respone;
            }
        }

        private ConnectionResponse CheckSendMeeting(AppointmentRequestItem item, ExchangeService exchangeService)
        {
            ConnectionResponse respone = new ConnectionResponse();
            respone.isSuccess = false;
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
                    appointment.Importance = item.Importance == AppointmentImportance.High ? Importance.High : (item.Importance == AppointmentImportance.Low ? Importance.Low : Importance.Normal);

                    //attachment
                    if (!String.IsNullOrEmpty(item.AttachmentPath))
                    {
                        appointment.Attachments.AddFileAttachment(item.AttachmentPath);
    
                    }

                    appointment.Save(SendInvitationsMode.SendToNone);
                    string receipent = item.RequiredAttendees;
                    string[] receipents = receipent.Split(';');
                    foreach (string to in receipents)
                    {
                        string ato = to.Trim();
                        if (!String.IsNullOrEmpty(ato))
                        {
                            appointment.RequiredAttendees.Add(ato);
                        }
                    }
                    appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
                    respone.isSuccess = true;
                }
                catch
                {

                }
            }

            return respone;

        }


        #region Custom
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            Uri redirectionUri;
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri)
                && redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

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

        public override bool SendMail(List<LibNotifier.Mail> mailList, MailSettings mailSettings)
        {
            return false;
        }

    }
}
