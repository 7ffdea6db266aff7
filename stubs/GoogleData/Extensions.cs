// Stand-in for the Google Data API client's extension elements (Google.GData.Extensions): an
// event's times, places and participants, with only the members the program calls.
using System;
using System.Collections.Generic;

namespace Google.GData.Extensions
{
    public class ExtensionCollection<T> : List<T>
    {
    }

    public class When
    {
        public When(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class Where
    {
        public string ValueString { get; set; }
    }

    public class Who
    {
        public string Rel { get; set; }
        public string Email { get; set; }
    }

    /// <summary>The rule of a repeating event; the program only tests whether an event has one.</summary>
    public class Recurrence
    {
    }
}
