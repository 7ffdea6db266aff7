// Stand-in for the EWS Managed API's service side (Microsoft.Exchange.WebServices.Data): the
// service binding with its credentials, URL and autodiscover, and the calendar search. It talks to
// the in-memory server of ExchangeStore.cs instead of a real Exchange server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1
    }

    public enum WellKnownFolderName
    {
        Calendar
    }

    public enum BasePropertySet
    {
        IdOnly
    }

    /// <summary>
    /// Whose mailbox a service opens. The stand-in checks no passwords.
    /// </summary>
    public abstract class ExchangeCredentials
    {
        internal string UserName;

        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return new WebCredentials(credentials.UserName, credentials.Password);
        }
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password)
        {
            UserName = username;
        }
    }

    public sealed class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public ExchangeCredentials Credentials { get; set; }

        public Uri Url { get; set; }

        /// <summary>
        /// The server's autodiscover answers for addresses of its domain with a redirection to its
        /// EWS URL, which the callback must accept; for other addresses no autodiscover service is
        /// found.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            if (!ExchangeStore.InDomain(emailAddress))
            {
                throw new InvalidOperationException("The Autodiscover service couldn't be located.");
            }
            string url = "https://" + ExchangeStore.Host + "/EWS/Exchange.asmx";
            if (!validateRedirectionUrlCallback(url))
            {
                throw new InvalidOperationException("Autodiscover blocked a potentially insecure redirection to " + url + ".");
            }
            Url = new Uri(url);
        }

        /// <summary>
        /// Copies of the calendar items that overlap the view's time span. Whole items are returned
        /// whatever the view's PropertySet names.
        /// </summary>
        public FindItemsResults<Appointment> FindAppointments(WellKnownFolderName parentFolderName, CalendarView calendarView)
        {
            Mailbox mailbox = Connect();
            FindItemsResults<Appointment> results = new FindItemsResults<Appointment>();
            foreach (Appointment appointment in mailbox.Calendar)
            {
                if (appointment.Start < calendarView.EndDate && appointment.End > calendarView.StartDate)
                {
                    results.Items.Add((Appointment)appointment.Copy());
                }
            }
            return results;
        }

        /// <summary>
        /// A request to the server: it fails as it would on the network unless Url is the server's
        /// EWS endpoint, and is refused unless the credentials name a user of its domain.
        /// </summary>
        internal Mailbox Connect()
        {
            if (Url == null)
            {
                throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");
            }
            if (Url.Scheme != Uri.UriSchemeHttps || !string.Equals(Url.Host, ExchangeStore.Host, StringComparison.OrdinalIgnoreCase))
            {
                throw new WebException("The request failed. The remote name could not be resolved: '" + Url.Host + "'", WebExceptionStatus.NameResolutionFailure);
            }
            if (!string.Equals(Url.AbsolutePath, "/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase))
            {
                throw new WebException("The request failed with HTTP status 404: Not Found.", WebExceptionStatus.ProtocolError);
            }
            Mailbox mailbox = Credentials == null || string.IsNullOrEmpty(Credentials.UserName) ? null : ExchangeStore.Open(Credentials.UserName);
            if (mailbox == null)
            {
                throw new WebException("The request failed with HTTP status 401: Unauthorized.", WebExceptionStatus.ProtocolError);
            }
            return mailbox;
        }
    }

    public sealed class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        internal DateTime StartDate { get; private set; }
        internal DateTime EndDate { get; private set; }
        public PropertySet PropertySet { get; set; }
    }

    /// <summary>
    /// Names a property to load. The stand-in always loads whole items, so it keeps nothing more.
    /// </summary>
    public sealed class PropertyDefinition
    {
        internal PropertyDefinition()
        {
        }
    }

    public sealed class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinition[] additionalProperties)
        {
        }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Subject = new PropertyDefinition();
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition();
        public static readonly PropertyDefinition End = new PropertyDefinition();
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition();
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition();
    }

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem>
    {
        internal FindItemsResults()
        {
            Items = new List<TItem>();
        }

        internal List<TItem> Items { get; private set; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
