/*
 * Models an appointment request: it extends Appointment with location, reminder, importance,
 * attendee, attachment and sender fields, all plain settable properties.
 */
namespace LibNotifier
{
    /// <summary>
    /// The values run Normal=0, Low=1, High=2, so comparing them by number does not order them by
    /// importance.
    /// </summary>
    public enum AppointmentImportance { Normal=0, Low, High};

    public class AppointmentRequestItem : Appointment
    {
        public string Location { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public AppointmentImportance Importance { get; set; }
        public string RequiredAttendees { get; set; }
        public string AttachmentPath { get; set; }
        public string SenderEmailAddress { get; set; }
    }
}
