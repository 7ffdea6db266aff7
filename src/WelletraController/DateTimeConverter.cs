/*
 * Converts the start and end of each time slot from one time zone to another with
 * TimeZoneInfo.ConvertTime.
 */
using LibNotifier;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace WelletraController
{
    public class DateTimeConverter
    {
        /// <summary>
        /// A null list gives an empty result. The returned list is new, but it holds the same
        /// TimeSlot objects as the input, so the caller's slots are converted in place too.
        /// Example: 09:00 in a UTC+2 zone converted to UTC becomes 07:00.
        /// </summary>
        public static List<TimeSlot> ConvertTimeZoneForTimeSlots(List<TimeSlot> slots, TimeZoneInfo startTimeZone, TimeZoneInfo endTimeZone)
        {
            List<TimeSlot> convertedSlots = new List<TimeSlot>();

            if (slots != null)
            {
                convertedSlots.AddRange(slots);
            }


            for (int i = 0; i < convertedSlots.Count; i++)
            {
                convertedSlots[i].StartTime = TimeZoneInfo.ConvertTime(convertedSlots[i].StartTime, startTimeZone, endTimeZone);
                convertedSlots[i].EndTime = TimeZoneInfo.ConvertTime(convertedSlots[i].EndTime, startTimeZone, endTimeZone);
            }

            return convertedSlots;
        }

    }
}
