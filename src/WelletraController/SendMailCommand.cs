/*
 * Sends a batch of mails through the mail service with the WelletraSystem mail settings, and
 * reports one success flag for the whole batch to the observer.
 */
using LibAppSettings;
using LibNotifier;
using System;
using System.Collections.Generic;

namespace WelletraController
{
    /// <summary>
    /// Sends all mails in mailList with the mail settings stored at sign-in or registration.
    /// </summary>
    public class SendMailCommand : MailCommand
    {
        public List<Mail> mailList;

        public override Int32 Execute()
        {
            try
            {
                mailService.Attach(observer);
                SendMailResponse response = new SendMailResponse();
				
				State check = SystemStatus.Instance().Check;
                MailSettings mailSettings = WelletraSystem.Instance().MailSettings;

                response.isSuccess = mailService.SendMail(mailList, mailSettings);
                mailService.Notify(response);
                mailService.Detach(observer);
            }
            catch (Exception ex)
            {
                // On an exception the observer is neither notified nor detached, and -1 is
                // returned.
                return -1;
            }

            return 0;
        }

    }
}
