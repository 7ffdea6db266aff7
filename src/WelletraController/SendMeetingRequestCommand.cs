/*
 * Sends one meeting request through the mail service and passes its success flag to the observer
 * in a SendMeetingRequestResponse; the observer stays attached only while the request is sent.
 */
using LibAppSettings;
using LibNotifier;
using System;

namespace WelletraController
{
    /// <summary>
    /// Sends a meeting request for item and reports only whether the send succeeded.
    /// </summary>
    public class SendMeetingRequestCommand : MailCommand
    {
        public AppointmentRequestItem item;
        public CalendarInfo calendarInfo;

        public override Int32 Execute() 
        {
            try
            {
                mailService.Attach(observer);

                SendMeetingRequestResponse requestResponse = new SendMeetingRequestResponse();
				State check = SystemStatus.Instance().Check;
                requestResponse.isSuccess = mailService.SendMeetingRequest(item, calendarInfo);

                mailService.Notify(requestResponse);
                mailService.Detach(observer);
            }
            catch (Exception ex)
            {
                // If the send throws, -1 is returned and the observer gets no response and stays
                // attached.
                return -1;
            }

            return 0;
        }
    }
}
