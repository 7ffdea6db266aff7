// Stand-in for the Google Data API client's calendar part (Google.GData.Calendar) and for Google's
// calendar service behind it: the service's calendars are kept in memory for the life of the
// process. Each account has one calendar, titled with its address and named by it in the feed
// addresses (https://www.google.com/calendar/feeds/ADDRESS/private/full).
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    public class CalendarEntry : AtomEntry
    {
    }

    public class EventEntry : AtomEntry
    {
        public ExtensionCollection<When> Times { get; } = new ExtensionCollection<When>();
        public ExtensionCollection<Where> Locations { get; } = new ExtensionCollection<Where>();
        public ExtensionCollection<Who> Participants { get; } = new ExtensionCollection<Who>();
        public bool Notifications { get; set; }
        public Recurrence Recurrence { get; set; }
    }

    public class CalendarFeed : AtomFeed
    {
    }

    public class EventFeed : AtomFeed
    {
    }

    /// <summary>Asks for the calendars of the signed-in account.</summary>
    public class CalendarQuery : FeedQuery
    {
    }

    /// <summary>Asks for the events of the calendar in the address that lie between StartTime and EndTime.</summary>
    public class EventQuery : FeedQuery
    {
        public EventQuery(string uri) : base(uri)
        {
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class CalendarService
    {
        private const string CALENDAR_ID_PREFIX = "http://www.google.com/calendar/feeds/default/calendars/";

        // The service's calendars: events by calendar address.
        private static readonly Dictionary<string, List<EventEntry>> calendars = new Dictionary<string, List<EventEntry>>(StringComparer.OrdinalIgnoreCase);

        private string userName;

        public CalendarService(string applicationName)
        {
        }

        public void setUserCredentials(string username, string password)
        {
            userName = username;
        }

        /// <summary>The account's own calendar; an account with no name has none.</summary>
        public CalendarFeed Query(CalendarQuery query)
        {
            CalendarFeed feed = new CalendarFeed();
            if (!string.IsNullOrEmpty(userName))
            {
                CalendarEntry entry = new CalendarEntry();
                entry.Title.Text = userName;
                entry.Id = new AtomId(CALENDAR_ID_PREFIX + userName);
                feed.Entries.Add(entry);
            }
            return feed;
        }

        public EventFeed Query(EventQuery query)
        {
            EventFeed feed = new EventFeed();
            lock (calendars)
            {
                List<EventEntry> events;
                if (calendars.TryGetValue(CalendarOf(query.Uri), out events))
                {
                    feed.Entries.AddRange(events.Where(e => e.Times.Any(w => w.EndTime > query.StartTime && w.StartTime < query.EndTime)));
                }
            }
            return feed;
        }

        /// <summary>Adds the event to the calendar in the address and to each participant's.</summary>
        public void Insert(Uri feedUri, EventEntry entry)
        {
            lock (calendars)
            {
                IEnumerable<string> owners = new[] { CalendarOf(feedUri) }.Concat(entry.Participants.Select(p => p.Email));
                foreach (string owner in owners.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    List<EventEntry> events;
                    if (!calendars.TryGetValue(owner, out events))
                    {
                        events = new List<EventEntry>();
                        calendars[owner] = events;
                    }
                    events.Add(entry);
                }
            }
        }

        // The calendar's address is the segment after "feeds/".
        private static string CalendarOf(Uri feedUri)
        {
            return Uri.UnescapeDataString(feedUri.Segments[3].TrimEnd('/'));
        }
    }
}
