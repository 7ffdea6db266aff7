/*
 * Mails errorMessage using the mail settings held by WelletraSystem, which WelletraLoginCommand
 * stores at login. No observer or response is used; Execute returns 0 on success and -1 on any
 * exception.
 */
using LibAppSettings;
using LibNotifier;
using System;

namespace WelletraController
{
    public class SendErrorMailCommand : MailCommand
    {
        public String errorMessage;

        public override Int32 Execute()
        {
            try
            {
     			State check = SystemStatus.Instance().Check;
               MailSettings mailSettings = WelletraSystem.Instance().MailSettings;

                mailService.SendErrorMail(errorMessage, mailSettings);
            }
            catch (Exception ex)
            {
                return -1;
            }

            return 0;
        }

    }
}
