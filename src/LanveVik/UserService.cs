/*
 * Sends authentication and registration requests as JSON POSTs to a configured service URL and
 * turns each JSON reply into a response object. Each public method fills a request contract and
 * serializes it into a MemoryStream. It uploads those bytes with WebClient to the base URL plus
 * "authenticate" or "register" and deserializes the returned bytes. Any exception along that path
 * is caught and reported as a failed response with a fixed message instead of being thrown. The
 * static AppID and URL are shared by every call, and the URL is taken from the UserServiceUrl app
 * setting when one exists.
 */
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Management;
using System.Configuration;

using LibNotifier;

namespace LanveVik
{
    public class UserService : Subject
    {
        /// <summary>
        /// Copied into the AppID field of every request built below.
        /// </summary>
        private static string WelletraAppId = "YOUR_APP_ID";
        /// <summary>
        /// This url needs to be set to the global userservice 
        /// of the Welletra server
        /// </summary>
        private static string UserServiceUrl = ConfigurationManager.AppSettings["UserServiceUrl"] ?? "http://203.0.113.10:3333/UserAuthenticationService.svc/";
        /// <summary>
        /// Authenticates to Welletra Server
        /// </summary>
        /// <param name="userId">
        /// Welletra user ID</param>
        /// <param name="password"> 
        /// Welletra Password
        /// </param>
        /// <returns>
        /// AuthenticationResponse: response from Welletra
        /// Server 
        /// </returns>
        public AuthenticateResponse AuthenticateToWelletraServer(string userId, string password)
        {
            WebClient wc = new WebClient();
            byte[] result = null;
            
            Stream sm = null;

            // Created before the try so the catch block has an object to mark as failed when an
            // exception comes before deserialization replaces it.
            AuthenticateResponse ar = new AuthenticateResponse();

            try
            {
                AuthenticateAction ac = new AuthenticateAction();
                ac.AppID = WelletraAppId;
                ac.UserId = userId;
                ac.Password = password;
                // Tells the service that the uploaded body is JSON.
                wc.Headers["Content-type"] = "application/json";
                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(AuthenticateAction));
                MemoryStream mss = new MemoryStream();
                js.WriteObject(mss, ac);
                // UploadData throws a WebException on an unreachable host or an HTTP error status,
                // which sends control to the catch block.
                result = wc.UploadData(UserServiceUrl + "authenticate", "POST",mss.ToArray());
                sm = new MemoryStream(result);

                DataContractJsonSerializer js2 = new DataContractJsonSerializer(typeof(AuthenticateResponse));
                ar = js2.ReadObject(sm) as AuthenticateResponse;
            }
            catch (Exception)
            {
                ar.IsAuthenticated = false;
                ar.Message = "Welletra server not found.";
            }
            finally
            {
                // sm is set only after a reply has arrived, so it stays null when the upload
                // itself failed.
                if (sm != null)
                {
                    sm.Flush();
                    sm.Close();
                }
            }

            return ar;
        }

        public RegisterResponse RegisterToWelletraServer(string userId, string password, string email)
        {
            WebClient wc = new WebClient();
            byte[] result = null;

            Stream sm = null;

            RegisterResponse rr = new RegisterResponse();

            try
            {
                RegisterAction ac = new RegisterAction();
                ac.AppID = WelletraAppId;
                ac.UserId = userId;
                ac.Password = password;
                ac.Email = email;
                wc.Headers["Content-type"] = "application/json";
                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(RegisterAction));
                MemoryStream mss = new MemoryStream();
                js.WriteObject(mss, ac);
                result = wc.UploadData(UserServiceUrl + "register", "POST", mss.ToArray());
                sm = new MemoryStream(result);

                DataContractJsonSerializer js2 = new DataContractJsonSerializer(typeof(RegisterResponse));
                rr = js2.ReadObject(sm) as RegisterResponse;
                // The as cast yields null when the reply does not deserialize to a
                // RegisterResponse, so a failure response is built to give callers a non-null
                // result.
                if(rr == null)
                {
                    rr = new RegisterResponse();
                    rr.IsRegistered = false;
                    rr.Message = "Welletra server not found.";
                }
            }
            catch (Exception)
            {
                // rr still holds the object created before the try, unless deserialization had
                // already replaced it.
                rr.IsRegistered = false;
                rr.Message = "Welletra server not found.";
            }
            finally
            {
                if (sm != null)
                {
                    sm.Flush();
                    sm.Close();
                }
            }

            return rr;
        }

        /// <summary>
        /// Walks the WMI Win32_NetworkAdapterConfiguration instances and returns the MAC address of
        /// the last IP-enabled adapter that has one. It returns an empty string when no adapter
        /// qualifies or the query throws.
        /// </summary>
        private string GetMacAddress()
        {
            String sMacAddress = "";

            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if (mo["MacAddress"] != null && (Boolean)mo["IPEnabled"] == true) sMacAddress = mo["MacAddress"].ToString();
                }
            }
            catch (Exception)
            {
            }
            return sMacAddress;
        }
    }

    /// <summary>
    /// InvalidAppId and DatabaseNotFound take implicit values, so they equal 1 and 2, following
    /// Success = 0.
    /// </summary>
    public enum ErrorCode
    {
        Error = -1,
        Success = 0,
        InvalidAppId,
        DatabaseNotFound
    }

}
