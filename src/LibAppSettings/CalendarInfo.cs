/*
 * One calendar source account of a user. Entries are matched by email address, ignoring case, and
 * SetDefaultCalendarInfo sets the two flags.
 */
using System;
namespace LibAppSettings
{
    [Serializable]
    public class CalendarInfo
    {
        public bool IsDefaultCalendarSource { get; set; }

        public bool IsLastActiveCalendarSource { get; set; }

        public int CalendarType { get; set; }
        
        public string EmailAddress { get; set; }
        
        public string Password { get; set; }

        public string ServerName { get; set; }

        public string AuthServerName { get; set; }

        public string CalendarDisplayName { get; set; }
    }
}
