/*
 * Sorts mail by purpose; General is value 0 and so is the default.
 */
namespace LibNotifier
{
    public enum MailType
    {
        General,
        Error,
        Invitation,
        UserNotification,
        AdminNotification
    }
}
