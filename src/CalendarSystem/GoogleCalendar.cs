/*
 * Reads events from a Google Calendar feed through the GData client. GetAllAppointments stores the
 * address and password in fields. Authenticate then sets the credentials and searches the user's
 * own calendars for the one titled with that address. That lookup fills the calendar id and feed
 * URL the event query needs, so it must run first. Events in the window are flattened into
 * Appointments, one per time entry for recurring events, and returned sorted by start. On any
 * failure the method sets the error fields and returns null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Calendar;
using Google.GData.Extensions;
using LibAppSettings;
using LibNotifier;
using System.Collections;
using System.Linq;

namespace CalendarSystem
{
    public class GoogleCalendar : CalendarService
    {
        #region Variable Members
        //constants
        private const string CALENDARS_URL = "https://www.google.com/calendar/feeds/default/owncalendars/full";
        /// <summary>
        /// Filled with the calendar id to give that calendar's private event feed.
        /// </summary>
        private const string CALENDAR_TEMPLATE = "https://www.google.com/calendar/feeds/{0}/private/full";
        
        /// <summary>
        /// Set only by SaveCalendarIdAndUrl, and null until a matching calendar is found.
        /// </summary>
        private string m_CalendarUrl;
        private string m_CalendarId;


        private string m_CalendarName;
        private string m_UserName;
        private string m_Password;
        #endregion
       
        public GoogleCalendar()
        {
        }

        public void SendMeetingRequest()
        {
        }

        public override List<Appointment> GetAllAppointments(CalendarInfo calendarInfo, int days = 30)
        {
            Google.GData.Calendar.CalendarService service = new Google.GData.Calendar.CalendarService("Welletra");

            // The calendar is found by a title equal to the address, so the address serves as both
            // calendar name and login.
            m_CalendarName = calendarInfo.EmailAddress;
            m_UserName = calendarInfo.EmailAddress;
            m_Password = calendarInfo.Password;

            try
            {
                if (this.Authenticate(service))
                {
                    EventQuery query = new EventQuery(m_CalendarUrl);
                    
                    // Same window as the other back ends: Monday midnight of this week up to now
                    // plus days.
                    query.StartTime = GetAppointmentSearchStartTime();
                    query.EndTime = DateTime.Now.AddDays(days);
                    EventFeed calFeed = service.Query(query);

                    IEnumerable<EventEntry> appEvents = calFeed.Entries.Cast<EventEntry>();
                    List<Appointment> appList = new List<Appointment>();
                    foreach (EventEntry currentEvent in appEvents)
                    {
                        // A single event takes its first time entry. An event without any time
                        // entry makes First() throw, which fails the whole call through the catch
                        // below.
                        if (currentEvent.Recurrence == null)
                        {
                            Appointment app = new Appointment();
                            app.Subject = currentEvent.Title.Text;
                            app.Body = currentEvent.Content.Content;
                            app.StartTime = currentEvent.Times.First().StartTime;
                            app.EndTime = currentEvent.Times.First().EndTime;
                            app.IsRecurring = false;
                            appList.Add(app);
                        }
                        else
                        {
                            // Each time entry of a recurring event becomes a separate appointment
                            // marked as recurring; Duration is not set on either path.
                            ExtensionCollection<When> whenCollection = currentEvent.Times;

                            foreach (When recurrenceWhen in whenCollection)
                            {
                                Appointment app = new Appointment();
                                app.Subject = currentEvent.Title.Text;
                                app.Body = currentEvent.Content.Content;
                                app.StartTime = recurrenceWhen.StartTime;
                                app.EndTime = recurrenceWhen.EndTime;
                                app.IsRecurring = true;
                                appList.Add(app);
                            }
                        } 
                    }
                    this.ErrorOccured = false;
                    // ErrorMessage carries a status text here even though no error occurred.
                    this.ErrorMessage = "Successfullay Loaded Google Appointments";
                    return appList.OrderBy(f => f.StartTime).ToList();
                }
                else
                {
                    this.ErrorOccured = true;
                    this.ErrorMessage = "Login Fail.";
                }

            }
            catch (Exception ex)
            {
                this.ErrorOccured = true;
                this.ErrorMessage = ex.Message;
            }

            // Reached after a failed login or an exception, so callers get null, unlike the empty
            // lists the other back ends return.
            return null;
        }
        private bool Authenticate(Google.GData.Calendar.CalendarService service)
        {
            service.setUserCredentials(m_UserName, m_Password);
            return SaveCalendarIdAndUrl(service);
        }
        /// <summary>
        /// Queries the user's own calendars and keeps the first whose title equals m_CalendarName.
        /// It returns false when none matches, which GetAllAppointments reports as a failed login.
        /// </summary>
        private bool SaveCalendarIdAndUrl(Google.GData.Calendar.CalendarService service)
        {
            
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri(CALENDARS_URL);

            CalendarFeed feed = service.Query(query);
            foreach (CalendarEntry entry in feed.Entries)
            {
                if (entry.Title.Text == m_CalendarName)
                {
                    // The id is the tail of the entry's Id URI after a fixed offset; a shorter URI
                    // throws, and GetAllAppointments catches it.
                    m_CalendarId = entry.Id.AbsoluteUri.Substring(55);

                    m_CalendarUrl = String.Format(CALENDAR_TEMPLATE, m_CalendarId);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null until a lookup has succeeded.
        /// </summary>
        public string GetCalendarId()
        {
            return m_CalendarId;
        }
    }
}
