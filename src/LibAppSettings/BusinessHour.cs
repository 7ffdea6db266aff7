/*
 * Business hours for one user, serialized as XML inside that user's settings.
 */
using System;
namespace LibAppSettings
{
    [Serializable]
    public class BusinessHour
    {
        public int StartTime { get; set; }

        public int EndTime { get; set; }

        public string TimeZoneId { get; set; }
    }
}
