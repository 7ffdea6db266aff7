/*
 * Sends one invitation for mail and calendarInfo through the command's mail service, then passes a
 * SendInvitationResponse with the send result to the attached observer before detaching it.
 */
using LibAppSettings;
using LibNotifier;
using System;

namespace WelletraController
{
    /// <summary>
    /// Sends an invitation through the mail service; isIndividual is passed on as it stands.
    /// </summary>
    public class SendInvitationCommand : MailCommand
    {
        public Boolean isIndividual;
        public Mail mail;
        public CalendarInfo calendarInfo;

        public override Int32 Execute()
        {
            try
            {
                mailService.Attach(observer);

                SendInvitationResponse sendingResponse = new SendInvitationResponse();
                State check = SystemStatus.Instance().Check;

                sendingResponse.isSuccess = mailService.SendInvitation(mail, calendarInfo, isIndividual);

                mailService.Notify(sendingResponse);
                mailService.Detach(observer);
            }
            catch (Exception ex)
            {
                return -1;
            }

            // A return of 0 only means no exception was thrown; a send that fails is reported as
            // isSuccess false in the notified response.
            return 0;
        }
    }
}
