// Stand-in for the program's own user service (the server behind LanveVik.UserService), which
// cannot be had here. A small HTTP server on 127.0.0.1 answering POST <base>authenticate and
// <base>register with the JSON that UserService writes and reads (the shapes of
// AuthenticateAction.cs). Users are kept in memory; a successful answer carries the mail
// settings the stand-in was started with (SMTP on 127.0.0.1, no SSL).
//
//   UserServiceStub <port> <base path> <smtp port> <sender address> <sender password>
//   e.g. UserServiceStub 18733 /UserAuthenticationService.svc/ 2525 welletra@localhost secret
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace UserServiceStub
{
    [DataContract]
    public class RegisterAction
    {
        [DataMember] public string AppID { get; set; }
        [DataMember] public string UserId { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string Email { get; set; }
    }

    [DataContract]
    public class MailSettings
    {
        [DataMember] public string SenderEmailAddress { get; set; }
        [DataMember] public string SenderPassword { get; set; }
        [DataMember] public string OutgoingServer { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public bool EnableSsl { get; set; }
    }

    [DataContract]
    public class AuthenticateResponse
    {
        [DataMember] public int ErrorCode { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public bool IsAuthenticated { get; set; }
        [DataMember] public MailSettings MailSettings { get; set; }
    }

    [DataContract]
    public class RegisterResponse
    {
        [DataMember] public int ErrorCode { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public bool IsRegistered { get; set; }
        [DataMember] public MailSettings MailSettings { get; set; }
    }

    public class UserServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, RegisterAction> users = new Dictionary<string, RegisterAction>();
        private readonly MailSettings mailSettings;

        private UserServer(MailSettings mailSettings)
        {
            this.mailSettings = mailSettings;
        }

        /// <summary>Starts listening on http://127.0.0.1:port + basePath and answers on a background thread.</summary>
        public static UserServer Start(int port, string basePath, int smtpPort, string senderAddress, string senderPassword)
        {
            UserServer server = new UserServer(new MailSettings
            {
                SenderEmailAddress = senderAddress,
                SenderPassword = senderPassword,
                OutgoingServer = "127.0.0.1",
                Port = smtpPort,
                EnableSsl = false
            });
            string path = basePath.Trim('/');
            string prefix = "http://127.0.0.1:" + port + "/" + (path.Length > 0 ? path + "/" : "");
            server.listener.Prefixes.Add(prefix);
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            Console.WriteLine("User service stand-in listening on " + prefix);
            return server;
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            object response;
            if (context.Request.HttpMethod == "POST" && path.EndsWith("/register"))
            {
                response = Register(Read(context));
            }
            else if (context.Request.HttpMethod == "POST" && path.EndsWith("/authenticate"))
            {
                response = Authenticate(Read(context));
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }
            MemoryStream body = new MemoryStream();
            new DataContractJsonSerializer(response.GetType()).WriteObject(body, response);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            body.WriteTo(context.Response.OutputStream);
        }

        private static RegisterAction Read(HttpListenerContext context)
        {
            return (RegisterAction)new DataContractJsonSerializer(typeof(RegisterAction)).ReadObject(context.Request.InputStream);
        }

        private RegisterResponse Register(RegisterAction action)
        {
            RegisterResponse response = new RegisterResponse { ErrorCode = -1, Message = "User id is already taken." };
            lock (users)
            {
                if (!string.IsNullOrEmpty(action.UserId) && !users.ContainsKey(action.UserId))
                {
                    users[action.UserId] = action;
                    response = new RegisterResponse { ErrorCode = 0, Message = "Registered.", IsRegistered = true, MailSettings = mailSettings };
                }
            }
            return response;
        }

        private AuthenticateResponse Authenticate(RegisterAction action)
        {
            RegisterAction user;
            lock (users)
            {
                if (action.UserId != null && users.TryGetValue(action.UserId, out user) && user.Password == action.Password)
                {
                    return new AuthenticateResponse { ErrorCode = 0, Message = "Authenticated.", IsAuthenticated = true, MailSettings = mailSettings };
                }
            }
            return new AuthenticateResponse { ErrorCode = -1, Message = "Wrong user id or password." };
        }

        public static void Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: UserServiceStub <port> <base path> <smtp port> <sender address> <sender password>");
                Environment.Exit(2);
            }
            Start(int.Parse(args[0]), args[1], int.Parse(args[2]), args[3], args[4]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
