/*
 * A working period as start and end minute values, both defaulting to 0.
 */
namespace LibNotifier
{
    public class WorkingHour
    {
        public int StartTimeInMinute { get; set; }
        public int EndTimeInMinute { get; set; }
    }
}
