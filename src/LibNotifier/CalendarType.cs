/*
 * Lists the calendar kinds; None is value 0 and so is the default for an unset field.
 */
namespace LibNotifier
{
    public enum CalendarType
    {
        None,
        Outlook,
        ExchangeServer,
        Google
    }
}
