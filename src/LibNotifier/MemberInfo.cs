/*
 * Carries one member's name, address, time zone, local start and end minute values, status flags,
 * and lists of free and blocked time slots.
 */
using System.Collections.Generic;

namespace LibNotifier
{
    public class MemberInfo
    {
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        
        public string TimeZoneId { get; set; }
        public int LocalStartTimeInMinute { get; set; }
        public int LocalEndTimeInMinute { get; set; }
        public bool AvailablityStatus { get; set; }
        public bool IsLoggedIn { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Both slot lists start as null, so they must be assigned before slots are added or
        /// iterated.
        /// </summary>
        public List<TimeSlot> FreeSlots { get; set; }
        public List<TimeSlot> BlockSlots { get; set; }
    }
}
