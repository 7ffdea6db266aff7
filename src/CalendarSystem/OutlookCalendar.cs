/*
 * Reads appointments from a locally installed Outlook through COM. Each public call first obtains
 * an Outlook instance with RetryCreateOutlookInstance, which retries creation and logs on to the
 * current MAPI profile. GetAllOutlookCalendars lists store names. GetAllAppointments opens the
 * store named by calendarInfo.CalendarDisplayName, takes its first appointment folder and hands it
 * to FindAppointments. That method keeps single appointments that overlap the window and expands
 * recurring series by probing each day for an occurrence. GetAllAppointments reports failures
 * through ErrorOccured and ErrorMessage with an empty list, while GetAllOutlookCalendars swallows
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Outlook =  Microsoft.Office.Interop.Outlook;
using LibAppSettings;
using LibNotifier;
using System.Runtime.InteropServices;

namespace CalendarSystem
{
    public class OutlookCalendar : CalendarService
    {
        /// <summary>
        /// Creates Outlook by ProgID, falling back to a fixed class id; it returns null if both
        /// fail and never throws.
        /// </summary>
        private Outlook.Application CreateOutlookInstance()
        {
            Outlook.Application ret = null;
            try
            {
                ret = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")) as Outlook.Application;
            }
            catch
            {
                try
                {
                    ret = (Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                }
                catch
                {
                }
            }
            return ret;
        }
        private Outlook.Application RetryCreateOutlookInstance()
        {
            int retryCounter = 0;
            Outlook.Application outlookInstance = null;
            // Makes up to 20 attempts with a 2 second pause after each failure, the last one
            // included. A missing Outlook therefore costs about 40 seconds of sleep before null is
            // returned.
            while (retryCounter < 20)
            {
                outlookInstance = this.CreateOutlookInstance();
                retryCounter++;
                if (outlookInstance != null)
                {
                    break;
                }
                try
                {
                    System.Threading.Thread.Sleep(2000);
                }
                catch
                {
                }
            }
            if (outlookInstance != null)
            {
                try
                {
                    // Logs on with the current profile name and no password, and skips the logon
                    // when there is no current profile. Any COM error is ignored, so the instance
                    // is still returned.
                    NameSpace ns = outlookInstance.GetNamespace("MAPI");
                    string profileName = ns.CurrentProfileName;
                    if (!string.IsNullOrEmpty(profileName))
                    {
                        ns.Logon(profileName, "", Type.Missing, Type.Missing);
                    }
                    ns = null;
                }
                catch
                {
                }
            }
            return outlookInstance;
        }
        public List<string> GetAllOutlookCalendars()
        {
            List<string> calendarNameList = new List<string>();
            Outlook.Application outlookInstance = this.RetryCreateOutlookInstance();
            if (outlookInstance != null)
            {
                try
                {
                    NameSpace ns = outlookInstance.GetNamespace("MAPI");
                    foreach (Store store in ns.Stores)
                    {
                        // Only stores with both a file path and a display name are listed, with
                        // names trimmed. An error partway through returns the names found so far.
                        string path = store.FilePath;
                        string displayname = store.DisplayName;
                        if (string.IsNullOrEmpty(path) == false && string.IsNullOrEmpty(displayname) == false)
                        {
                            displayname = displayname.Trim();
                            calendarNameList.Add(displayname);
                        }
                        continue;
                    }
                }
                catch (System.Exception)
                {
                }
            }
            return calendarNameList;
        }

        public override List<Appointment> GetAllAppointments(CalendarInfo calendarInfo, int days)
        {
            this.ErrorOccured = false;
            List<Appointment> appointmentList = new List<Appointment>();
            Outlook.Application outlookInstance = this.RetryCreateOutlookInstance();
            if (outlookInstance == null)
            {
                this.ErrorOccured = true;
                this.ErrorMessage = "Could not initialize Microsoft Outlook";
                return appointmentList;
            }
            try
            {
                NameSpace ns = outlookInstance.GetNamespace("MAPI");
                try
                {
                    // The store is looked up by display name; an unknown name throws and is
                    // reported by the catch below.
                    MAPIFolder f = ns.Stores[calendarInfo.CalendarDisplayName].GetRootFolder();
                    Outlook.Folders folderList = f.Folders;

                    foreach (Outlook.Folder folder in folderList)
                    {
                        // Only the first folder that holds appointments is read. If there is none,
                        // the list stays empty and no error is set.
                        if (folder.DefaultItemType == Outlook.OlItemType.olAppointmentItem)
                        {
                            appointmentList = this.FindAppointments(folder, days);
                            break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    this.ErrorOccured = true;
                    this.ErrorMessage = ex.Message;
                }
            }
            catch (System.Exception ex)
            {
                this.ErrorOccured = true;
                this.ErrorMessage = ex.Message;
            }

            // Sorted by start in every case, including when the list is empty.
            return appointmentList.OrderBy(f => f.StartTime).ToList();
        }
        private List<Appointment> FindAppointments(Folder folder, int days)
        {
            List<Appointment> appointmentList = new List<Appointment>();
            Outlook.Items items = folder.Items;
            // With recurrences off, each recurring series appears once as its master item, which
            // the loop below expands itself.
            items.IncludeRecurrences = false;
            DateTime start = GetAppointmentSearchStartTime();
            DateTime end = DateTime.Now.AddDays(days);

            foreach (object item in items)
            {
                if (item is Outlook.AppointmentItem)
                {
                    Outlook.AppointmentItem appItem = item as Outlook.AppointmentItem;

                    if (appItem.IsRecurring)
                    {
                        Outlook.RecurrencePattern pattern = appItem.GetRecurrencePattern();
                        // Probes run from the window's first day to its last, each at the series'
                        // start time. For example, a window from Monday to the Wednesday after
                        // next with a 9:00 series tries Monday 9:00 through that Wednesday 9:00,
                        // which is 10 probes.
                        DateTime recStart = new DateTime(start.Year, start.Month, start.Day, appItem.Start.Hour, appItem.Start.Minute, appItem.Start.Second);
                        DateTime recEnd = new DateTime(end.Year, end.Month, end.Day, appItem.Start.Hour, appItem.Start.Minute, appItem.Start.Second);
                        AppointmentItem recItem = null;
                        for (DateTime day = recStart; day <= recEnd; day = day.AddDays(1))
                        {
                            try
                            {
                                // A day without an occurrence makes GetOccurrence throw, and the
                                // empty catch skips that day.
                                recItem = pattern.GetOccurrence(day);

                                appointmentList.Add(this.GetAppointment(recItem));
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // A single appointment is kept when it overlaps the window at all,
                        // including when only its ends touch it.
                        if (appItem.End < start || appItem.Start > end)
                        {
                            //do Nothing
                        }
                        else
                        {
                            appointmentList.Add(this.GetAppointment(appItem));
                        }
                    }
                }
            }

            return appointmentList;
        }

        /// <summary>
        /// Duration is taken from Outlook as given, and Body is always empty for this back end.
        /// </summary>
        private Appointment GetAppointment(Outlook.AppointmentItem item)
        {
            return new Appointment()
            {
                Subject = item.Subject,
                IsRecurring = item.IsRecurring,
                Duration = item.Duration,
                StartTime = item.Start,
                EndTime = item.End,
                Body = ""
            };
        }
    }
}
