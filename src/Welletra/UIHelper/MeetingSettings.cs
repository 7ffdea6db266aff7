/*
 * Provides the fixed set of meeting durations offered to callers. Each entry pairs a minute count
 * in Value with a display label in Text.
 */
using System.Collections.Generic;

namespace Welletra.UIHelper
{
    public class MeetingTime
    {
        public int Value { get; set; }
        public string Text { get; set; }
    }

    public class MeetingSettings
    {
        /// <summary>
        /// Builds a new list on every call, ordered from 30 to 180 minutes, so one caller can
        /// change its list without affecting another's.
        /// </summary>
        public List<MeetingTime> GetMeetingTimes()
        {
            var list = new List<MeetingTime>();
            
            var meetingTime = new MeetingTime { Value = 30, Text = "30 mins" };
            list.Add(meetingTime);

            meetingTime = new MeetingTime { Value = 45, Text = "45 mins" };
            list.Add(meetingTime);

            meetingTime = new MeetingTime { Value = 60, Text = "1 hour" };
            list.Add(meetingTime);

            meetingTime = new MeetingTime { Value = 90, Text = "1.5 hours" };
            list.Add(meetingTime);

            meetingTime = new MeetingTime { Value = 120, Text = "2 hours" };
            list.Add(meetingTime);

            meetingTime = new MeetingTime { Value = 180, Text = "3 hours" };
            list.Add(meetingTime);

            return list;
        }
    }
}
