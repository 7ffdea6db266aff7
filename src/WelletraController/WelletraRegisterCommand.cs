/*
 * Registers userId, password and email with the server through a new UserService, copies the
 * server's error code, registration flag and message into a WelletraRegisterResponse, and notifies
 * the observer with it.
 */
using LanveVik;
using LibNotifier;
using System;

namespace WelletraController
{
    /// <summary>
    /// Registers a new account and, like sign-in, stores the returned mail settings even when
    /// registration fails.
    /// </summary>
    public class WelletraRegisterCommand : AbstractCommand
    {
        public string userId;
        public string password;
        public string email;

        public override Int32 Execute() 
        {
            try
            {
                UserService service = new UserService();
                service.Attach(observer);
                WelletraRegisterResponse response = new WelletraRegisterResponse();

                State check = SystemStatus.Instance().Check;

                RegisterResponse registerResponse = service.RegisterToWelletraServer(userId, password, email);

                // This overwrites the shared mail settings that SendMailCommand and
                // SendErrorMailCommand read later, before IsRegistered is looked at.
                WelletraSystem.Instance().MailSettings = registerResponse.MailSettings;

                response.ErrorCode = registerResponse.ErrorCode;
                response.IsRegistered = registerResponse.IsRegistered;
                response.ErrorMessage = registerResponse.Message;
                service.Notify(response);
                service.Detach(observer);
            }
            catch (Exception ex)
            {
                // An exception returns -1 without notifying, so the observer receives no response.
                return -1;
            }

            return 0;
        }

    }
}
