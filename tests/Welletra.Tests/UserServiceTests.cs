/*
 * Registers and signs in users through the process-wide WelletraSystem, against a user server that
 * each test instance starts on port 18734 and stops in Dispose. Each helper makes a fresh
 * TestObserver, starts the command and waits for the last response of the expected type. Sign-in
 * is checked both for credentials and for the mail settings the server returns.
 */
using System;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// Registration and sign-in through WelletraSystem against the user-service stand-in, started
    /// on the address App.config gives as UserServiceUrl.
    /// </summary>
    public class UserServiceTests : IDisposable
    {
        private const int SmtpPort = 2526;
        /// <summary>
        /// Besides the service path, the server is given the SMTP port, the sender address and the
        /// sender password that sign-in hands back as mail settings.
        /// </summary>
        private readonly UserServiceStub.UserServer server = UserServiceStub.UserServer.Start(18734, "/UserAuthenticationService.svc/", SmtpPort, "us-tests@localhost", "us-secret");

        public void Dispose() { server.Stop(); }

        private static WelletraRegisterResponse Register(string userId, string password)
        {
            TestObserver observer = new TestObserver();
            WelletraSystem.Instance().RegisterToWelletraServer(userId, password, userId + "@localhost", observer);
            return observer.Wait<WelletraRegisterResponse>();
        }

        private static WelletraLoginResponse LogIn(string userId, string password)
        {
            TestObserver observer = new TestObserver();
            WelletraSystem.Instance().LoginToWelletraServer(userId, password, observer);
            return observer.Wait<WelletraLoginResponse>();
        }

        [Fact]
        public void RegistrationSucceedsThenTheSameIdIsRefused()
        {
            WelletraRegisterResponse first = Register("us-anna", "pw-anna");
            Assert.True(first.IsRegistered, first.ErrorMessage);
            // A second registration of the same id must be refused, even with a different
            // password.
            Assert.False(Register("us-anna", "other").IsRegistered);
        }

        [Fact]
        public void SignInKeepsTheMailSettingsAndRefusesAWrongPassword()
        {
            Assert.True(Register("us-ben", "pw-ben").IsRegistered);

            WelletraLoginResponse login = LogIn("us-ben", "pw-ben");
            Assert.True(login.IsAuthenticated, login.ErrorMessage);
            MailSettings settings = WelletraSystem.Instance().MailSettings;
            // Each mail setting must match what the server was started with: loopback host,
            // SmtpPort, no SSL and the sender account.
            Assert.Equal("127.0.0.1", settings.OutgoingServer);
            Assert.Equal(SmtpPort, settings.Port);
            Assert.False(settings.EnableSsl);
            Assert.Equal("us-tests@localhost", settings.SenderEmailAddress);
            Assert.Equal("us-secret", settings.SenderPassword);

            Assert.False(LogIn("us-ben", "wrong").IsAuthenticated);

            // Stopping the server makes the next sign-in hit an unreachable address; Dispose then
            // calls Stop a second time.
            server.Stop();
            WelletraLoginResponse unreachable = LogIn("us-ben", "pw-ben");
            Assert.False(unreachable.IsAuthenticated);
            Assert.Equal("Welletra server not found.", unreachable.ErrorMessage);
        }
    }
}
