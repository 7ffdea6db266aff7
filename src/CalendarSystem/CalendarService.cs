/*
 * Shared base for calendar back ends. Each subclass fetches appointments from its own source
 * through GetAllAppointments. This class holds appointment and block lists that callers assign,
 * and turns them into free time. FindAvailableSlots merges both lists, sorts them by start, and
 * sweeps a cursor from the next half hour across a window of the given number of days, emitting
 * every gap. GetAppointmentSearchStartTime gives the subclasses a common query start at the
 * beginning of the current week.
 */
using System;
using System.Collections.Generic;
using LibAppSettings;
using System.Linq;
using LibNotifier;

namespace CalendarSystem
{
    public abstract class CalendarService : Subject
    {
        protected List<TimeSlot> blockList;
        protected List<TimeSlot> appointmentList;

        public bool ErrorOccured { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The setter copies the items into a fresh list, so later changes to the caller's list
        /// don't reach it, while the getter hands back the held list itself. A null value makes
        /// AddRange throw.
        /// </summary>
        public List<TimeSlot> BlockList { get { return blockList; } 
                                          set { blockList = new List<TimeSlot>(); blockList.AddRange(value);
                                               } 
                                        }
        public List<TimeSlot> AppointmentList { get { return appointmentList; }
                                                set { appointmentList = new List<TimeSlot>(); appointmentList.AddRange(value);
                                                } 
                                            }

        public WorkingHour WorkHour { get; set; }

        public string TimeZoneId
        {
            get
            {
                return TimeZoneInfo.Local.Id;
            }
        }

        protected DateTime GetAppointmentSearchStartTime()
        {
            DateTime now = DateTime.Now;
            // Midnight on this week's Monday; Sunday ends the week.
            if (now.DayOfWeek != DayOfWeek.Monday)
            {
                // Steps back to Monday: Sunday (0) gives (0+6)%7 = 6 days back, and Wednesday (3)
                // gives 2.
                now = now.AddDays(-(((int)now.DayOfWeek + 6) % 7));
            }
            // Drops the time of day, so every search starts at midnight.
            now = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            return now;
        }

        public abstract List<Appointment> GetAllAppointments(CalendarInfo calendarInfo, int days = 30);
        public List<TimeSlot> FindAvailableSlots(int days = 30)
        {
            List<TimeSlot> allappointmentList = new List<TimeSlot>();
            List<TimeSlot> availableList = new List<TimeSlot>();
           
            if (appointmentList != null && appointmentList.Count > 0)
            {
                allappointmentList.AddRange(appointmentList);
            }
            if (blockList != null && blockList.Count > 0)
            {
                allappointmentList.AddRange(blockList);
            }
           
            TimeSlot availableSlot = new TimeSlot();
            DateTime now = DateTime.Now;

            // Rounds up to the next half hour: 10:17 becomes 10:30 and 10:45 becomes 11:00, while
            // an exact hour is kept as it is.
            if (now.Minute > 0)
            {
                int mins = 0;
                if (now.Minute < 30)
                {
                    mins = 30 - now.Minute;
                } else if (now.Minute < 60)
                {
                    mins = 60 - now.Minute;
                }
                now = now.AddMinutes(mins);
            }
            // Seconds and smaller units are cut, so at 10:00:40 the window starts at 10:00:00,
            // slightly before the real time.
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            DateTime availableStartTime = now;
            if (allappointmentList.Count == 0)
            {
                //day is free
                availableSlot = new TimeSlot();
                availableSlot.StartTime = now;
                availableSlot.EndTime = now.AddDays(days);
                availableList.Add(availableSlot);
                return availableList;
            }

            State systemCheck = SystemStatus.Instance().Check;
            // The sweep needs entries in start order; overlapping appointments and blocks then
            // merge, because the cursor only ever moves to an entry's end.
            allappointmentList = allappointmentList.OrderBy(f => f.StartTime).ToList();

            foreach (TimeSlot slot in allappointmentList)
            {
                // Only entries that reach the cursor and start before the window end count.
                // Because EndTime >= cursor is required, the cursor never moves backwards, and an
                // entry nested inside an earlier one is skipped.
                if (slot.EndTime >= availableStartTime && slot.StartTime < now.AddDays(days))
                {
                    // Example: for a window from 9:30 to 9:30 the next day with entries
                    // 10:00–11:00 and 10:30–12:00, this emits the gap 9:30–10:00. The cursor then
                    // goes to 11:00 and 12:00, and the tail step below adds 12:00 to the window
                    // end.
                    if (slot.StartTime > availableStartTime)
                    {
                        availableSlot = new TimeSlot();
                        availableSlot.StartTime = availableStartTime;
                        availableSlot.EndTime = slot.StartTime;
                        availableList.Add(availableSlot);
                    }
                    availableStartTime = slot.EndTime;
                }
            }
            systemCheck = SystemStatus.Instance().Check;
            // The time after the last counted entry up to the window end is free as well.
            if (availableStartTime < now.AddDays(days))
            {
                availableSlot = new TimeSlot();
                availableSlot.StartTime = availableStartTime;
                availableSlot.EndTime = now.AddDays(days);
                availableList.Add(availableSlot);
            }

            return availableList;
        }
    }
}
