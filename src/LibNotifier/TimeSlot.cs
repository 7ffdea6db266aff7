/*
 * A time range stored as start and end DateTime values, both defaulting to DateTime.MinValue.
 */
using System;

namespace LibNotifier
{
    public class TimeSlot
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
