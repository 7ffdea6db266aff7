/*
 * Reads a mailbox calendar from Exchange through the EWS managed API. GetAllAppointments calls
 * CheckAuth, which tries two ways to reach the server. One is Autodiscover with the e-mail
 * address; the other is a fixed EWS URL built from a server name, tried with two user name forms.
 * The order depends on whether calendarInfo already names an auth server. A successful attempt
 * ends in CheckConnection, which runs the calendar query and carries the raw results back in a
 * ConnectionResponse. On success the results are mapped to the app's Appointment type, and the
 * host that worked is stored back into calendarInfo.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Autodiscover;
using LibAppSettings;
using System.Net.Security;
using LibNotifier;
using Appointment = LibNotifier.Appointment;

namespace CalendarSystem
{
    public class ExchangeServer : CalendarService
    {
        /// <summary>
        /// Result of one connection attempt: the query results, a success flag, the last error text
        /// and the host to remember.
        /// </summary>
        private class ConnectionResponse
        {
            public FindItemsResults<Microsoft.Exchange.WebServices.Data.Appointment> Appointment { get; set; }
            public bool isSuccess { get; set; }
            public string Message { get; set; }
            public string AuthServer { get; set; }
        }

        /// <summary>
        /// With a known host the manual path goes first and Autodiscover is the fallback; with an
        /// unknown host Autodiscover goes first, then the manual path against
        /// calendarInfo.ServerName. The returned response is always the last attempt's, so on total
        /// failure its Message is that attempt's error.
        /// </summary>
        private ConnectionResponse CheckAuth(CalendarInfo calendarInfo, int days = 30)
        {
            ConnectionResponse ret = new ConnectionResponse();
            #region Check the availability

            bool isAuthServerNameAvailable = !string.IsNullOrEmpty(calendarInfo.AuthServerName);
            string serverName = @"";
            if (isAuthServerNameAvailable)
            {
                serverName = calendarInfo.AuthServerName;
            }
            else
            {
                serverName = calendarInfo.ServerName;
            }
            #endregion

            if (isAuthServerNameAvailable == false)
            {
                //We dont knwo  the auth server
                //Use auto discover method to find the auth server
                ret = CheckWithAutoDiscover(calendarInfo, serverName, days);
                if (ret.isSuccess)
                    return ret;
                //Check with the manual mathod
                ret = CheckManual(calendarInfo, serverName, days);
                // Set even when the manual attempt failed; GetAllAppointments only copies it on
                // success.
                ret.AuthServer = serverName;
            }
            else
            {
                //it is already known
                ret = CheckManual(calendarInfo, serverName, days);
                if (ret.isSuccess)
                {
                    ret.AuthServer = serverName;
                    return ret;
                }
                //Use auto discover method to find the auth server
                ret = CheckWithAutoDiscover(calendarInfo, serverName, days);
            }
           
            return ret;
        }
        private ConnectionResponse CheckWithAutoDiscover(CalendarInfo calendarInfo, string serverName, int days)
        {
            string authServer = "";
            ConnectionResponse ret = new ConnectionResponse();
            ExchangeService exchangeService = null;
            bool isDiscovered = false;

            try
            {

                // ServicePointManager's callback is static, so this check applies to every HTTPS
                // request in the process, not only to this service.
                ServicePointManager.ServerCertificateValidationCallback = this.CertificateValidationCallback;
                // Requests use the Exchange 2007 SP1 schema.
                exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);

                try
                {

                    exchangeService.Credentials = new WebCredentials(calendarInfo.EmailAddress, calendarInfo.Password);
                    // Autodiscover looks up the EWS endpoint from the address's domain, and
                    // follows redirections only when RedirectionUrlValidationCallback accepts
                    // them.
                    exchangeService.AutodiscoverUrl(calendarInfo.EmailAddress, RedirectionUrlValidationCallback);
                    authServer = exchangeService.Url.Host;
                    isDiscovered = true;
                }
                catch (Exception ex)
                {
                    ret.Message = ex.Message;
                }

            }
            catch (Exception e)
            {
                ret.Message = e.Message;
            }
            // An error in either stage leaves isDiscovered false, and the response then carries
            // only the message with isSuccess false.
            if (isDiscovered)
            {
                ret = CheckConnection(exchangeService, days);
                ret.AuthServer = authServer;
            }
            else
            {
                ret.isSuccess = false;
            }
            return ret;
        }
        private ConnectionResponse CheckManual(CalendarInfo calendarInfo, string serverName, int days)
        {
            ConnectionResponse ret = new ConnectionResponse();
            try
            {
                //check manual if not
                string[] emailArray = calendarInfo.EmailAddress.Split('@');
                string userNamefromEmail = emailArray[0];
                ServicePointManager.ServerCertificateValidationCallback = this.CertificateValidationCallback;
                ExchangeService exchangeService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                exchangeService.Credentials = new NetworkCredential(userNamefromEmail, calendarInfo.Password);
                string exchangeLocation = "https://" + serverName + "/EWS/Exchange.asmx";
                exchangeService.Url = new Uri(exchangeLocation);
                ret.AuthServer = serverName;

                ret = CheckConnection(exchangeService, days);
                if (ret.isSuccess)
                {
                    return ret;
                }
                exchangeService.Credentials = new NetworkCredential(calendarInfo.EmailAddress, calendarInfo.Password);

                ret = CheckConnection(exchangeService, days);
                return ret;

            }
            catch (Exception ex)
            {
                ret.isSuccess = false;
                ret.Message = ex.Message;
                return ret;
            }
        }

        public override List<Appointment> GetAllAppointments(CalendarInfo calendarInfo, int days = 30)
        {
            List<Appointment> retAppointmentList = new List<Appointment>();

            #region Check the connection

            ConnectionResponse ret = CheckAuth(calendarInfo, days);
            if (ret.isSuccess)
            {
                retAppointmentList = GetAppointments(ret.Appointment);
                // Remembering the host makes the next call take the manual path first, against
                // this server.
                calendarInfo.AuthServerName = ret.AuthServer;
            }
            this.ErrorOccured = !ret.isSuccess;
            // On success the message from CheckConnection is null, so ErrorMessage is cleared.
            this.ErrorMessage = ret.Message;

            #endregion

            return retAppointmentList;
        }

        /// <summary>
        /// Maps EWS items to the app's Appointment. Duration is in whole minutes, truncated, so
        /// 90.5 minutes gives 90. An item whose properties can't be read is skipped without notice,
        /// and Body is left unset.
        /// </summary>
        private List<Appointment> GetAppointments(FindItemsResults<Microsoft.Exchange.WebServices.Data.Appointment> appointmentList)
        {
            List<Appointment> retAppointmentList = new List<Appointment>();
            Appointment appointment;
            foreach (Microsoft.Exchange.WebServices.Data.Appointment item in appointmentList)
            {
                try
                {
                    appointment = new Appointment();
                    appointment.Subject = item.Subject;
                    appointment.StartTime = item.Start;
                    appointment.EndTime = item.End;
                    TimeSpan ts = appointment.EndTime.Subtract(appointment.StartTime);
                    appointment.Duration = (int)ts.TotalMinutes;
                    appointment.IsRecurring = item.IsRecurring;
                    retAppointmentList.Add(appointment);
                }
                catch (Exception e1)
                {
                }

            }

            return retAppointmentList;
        }
        private ConnectionResponse CheckConnection(ExchangeService exchangeService, int days)
        {
            ConnectionResponse ret = new ConnectionResponse();
            try
            {
                // The window runs from midnight of this week's Monday to now plus days. A
                // CalendarView returns the single occurrences of recurring series inside it rather
                // than the series masters.
                DateTime start = GetAppointmentSearchStartTime();
                DateTime end = DateTime.Now.AddDays(days);
                CalendarView cView = new CalendarView(start, end);

                // Only these properties are loaded. GetAppointments reads Subject, Start, End and
                // IsRecurring from this set, and a property outside it can't be read from the
                // items.
                cView.PropertySet = new PropertySet(BasePropertySet.IdOnly, ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End, AppointmentSchema.IsRecurring, AppointmentSchema.AppointmentType);

                FindItemsResults<Microsoft.Exchange.WebServices.Data.Appointment> appointments = exchangeService.FindAppointments(
                             WellKnownFolderName.Calendar,
                             cView);
                ret.Appointment = appointments;

            }
            catch (Exception e1)
            {
                ret.isSuccess = false;
                ret.Message = e1.Message;
                return ret;
            }
            ret.isSuccess = true;
            return ret;
        }

        /// <summary>
        /// Accepts an Autodiscover redirection only to an absolute https URL; anything else stops
        /// the redirection.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            Uri redirectionUri;
            return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri)
                && redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Installed as the process-wide certificate check by both connection paths.
        /// </summary>
        private bool CertificateValidationCallback(
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // Any other error, a self-signed certificate or a name mismatch among them, is refused.
            return false;
        }



        /// <summary>
        /// Reverse DNS lookup of an address. Any failure, such as an unresolvable or malformed
        /// address, gives an empty string.
        /// </summary>
        public string GetRootDomain(string ipAddress)
        {
            try
            {
                IPHostEntry hostInfo = Dns.GetHostByAddress(ipAddress);
                return hostInfo.HostName;
            }
            catch (Exception e1)
            {
            }
            return "";
        }
    }
}
