/*
 * Authenticates userId and password through UserService and reports the outcome to the observer as
 * a WelletraLoginResponse. The server's error code, authentication flag and message are copied
 * into the response. Mail settings are stored before the observer is notified, so a handler
 * reacting to the login can already send mail with them. An exception returns -1 and skips
 * notification.
 */
using LanveVik;
using LibNotifier;
using System;

namespace WelletraController
{
    /// <summary>
    /// Authenticates against the server and stores the returned mail settings in WelletraSystem
    /// for later mail commands.
    /// </summary>
    public class WelletraLoginCommand : AbstractCommand
    {
        public string userId;
        public string password;

        public override Int32 Execute() 
        {
            try
            {
                UserService service = new UserService();
                service.Attach(observer);
                WelletraLoginResponse loginResponse = new WelletraLoginResponse();

                State check = SystemStatus.Instance().Check;
                AuthenticateResponse authenticateResponse = service.AuthenticateToWelletraServer(userId, password);
    
                // Assigned whatever the authentication outcome, so a failed login also replaces
                // earlier settings with what the server returned.
                WelletraSystem.Instance().MailSettings = authenticateResponse.MailSettings;

                loginResponse.ErrorCode = authenticateResponse.ErrorCode;
                loginResponse.IsAuthenticated = authenticateResponse.IsAuthenticated;
                loginResponse.ErrorMessage = authenticateResponse.Message;
                service.Notify(loginResponse);
                service.Detach(observer);
            }
            catch (Exception ex)
            {
                return -1;
            }

            return 0;
        }

    }
}
