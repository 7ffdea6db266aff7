/*
 * Data contracts that DataContractJsonSerializer turns into JSON request bodies for the user
 * service and reads back from its replies. RegisterAction inherits AppID, UserId and Password, so
 * a register request carries all three plus Email. Both response types carry ErrorCode, Message
 * and MailSettings. They differ only in whether their flag reports IsAuthenticated or
 * IsRegistered.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Management;

using LibNotifier;


namespace LanveVik
{
    #region Action
    [DataContract()]
    public class AuthenticateAction
    {
        [DataMember()]
        public string AppID { get; set; }

        [DataMember()]
        public string UserId { get; set; }

        [DataMember()]
        public string Password { get; set; }
    }

    /// <summary>
    /// Because RegisterAction derives from AuthenticateAction, its serialized JSON includes the
    /// inherited data members alongside Email.
    /// </summary>
    [DataContract()]
    public class RegisterAction : AuthenticateAction
    {
        [DataMember()]
        public string Email { get; set; }
    }
    #endregion

    #region Response
    [DataContract()]
    public class AuthenticateResponse
    {
        [DataMember()]
        public int ErrorCode { get; set; }

        [DataMember()]
        public string Message { get; set; }

        [DataMember()]
        public Boolean IsAuthenticated { get; set; }

        [DataMember()]
        public MailSettings MailSettings { get; set; }
    }

    [DataContract()]
    public class RegisterResponse
    {
        [DataMember()]
        public int ErrorCode { get; set; }

        [DataMember()]
        public string Message { get; set; }

        [DataMember()]
        public Boolean IsRegistered { get; set; }

        [DataMember()]
        public MailSettings MailSettings { get; set; }
    }
    #endregion
}
