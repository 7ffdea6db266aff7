using System;

namespace LibNotifier
{
    /// <summary>
    /// One calendar item as the calendars read it; Duration is in minutes.
    /// </summary>
    public class Appointment
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Duration { get; set; }
        public bool IsRecurring { get; set; }
    }
}
