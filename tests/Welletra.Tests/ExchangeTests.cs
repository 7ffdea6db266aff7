/*
 * Exercises the Exchange calendar and mail path of WelletraSystem. Each test points the EWS host
 * and domain environment variables at the test host and signs in a user whose default calendar is
 * an Exchange account. It then runs a system command with a TestObserver, blocks on the typed
 * response, and checks both that response and the per-address mailboxes that ExchangeStore.Find
 * returns. The cases are meeting requests reaching attendees and being read back by the organizer,
 * invitations sent per recipient or to all at once, and server-name selection for an address
 * outside the domain.
 */
using System;
using System.Collections.Generic;
using LibAppSettings;
using LibNotifier;
using MailSystem;
using Microsoft.Exchange.WebServices.Data;
using WelletraController;
using Xunit;
using Appointment = LibNotifier.Appointment;

namespace Welletra.Tests
{
    /// <summary>
    /// The Exchange back end through WelletraSystem, against the in-memory Exchange stand-in.
    /// </summary>
    public class ExchangeTests
    {
        /// <summary>
        /// Host is the server name that the last test needs to authenticate; Domain is appended to
        /// every mailbox address the other tests create.
        /// </summary>
        const string Host = "ews.exchange-tests.test";
        const string Domain = "exchange-tests.test";
        /// <summary>
        /// WelletraSystem is reached through Instance() rather than constructed, so each test sets
        /// UserId and user settings itself through SignIn before running any command.
        /// </summary>
        readonly WelletraSystem system = WelletraSystem.Instance();

        public ExchangeTests()
        {
            // xUnit runs the constructor before every test, so both variables are set before any
            // Exchange command runs.
            Environment.SetEnvironmentVariable("WELLETRA_EWS_HOST", Host);
            Environment.SetEnvironmentVariable("WELLETRA_EWS_DOMAIN", Domain);
        }

        /// <summary>Signs in a user whose default calendar is this Exchange account.</summary>
        CalendarInfo SignIn(string address, string serverName)
        {
            // CalendarType is held as an int, so the enum is cast; ServerName is the field the
            // last test changes to pick the endpoint.
            CalendarInfo info = new CalendarInfo { CalendarType = (int)LibNotifier.CalendarType.ExchangeServer, EmailAddress = address, Password = "secret", ServerName = serverName };
            system.UserId = "exchange-tester";
            // Passing a new UserSettings with an empty folder list for the fixed user id keeps
            // folder entries from other tests out of this one.
            system.UpdateUserSettings(new UserSettings { WelletraUserID = "exchange-tester", FolderInfos = new List<FolderInfo>() });
            system.AddCalendarInfo(info);
            system.SetDefaultCalendarInfo(info);
            return info;
        }

        /// <summary>
        /// Starts GetAllAppointments with a fresh observer and blocks until its
        /// GetAllAppointmentsResponse arrives, so callers read ErrorCode and appointments directly.
        /// </summary>
        GetAllAppointmentsResponse GetAll(CalendarInfo info)
        {
            TestObserver observer = new TestObserver();
            system.GetAllAppointments(observer, info);
            return observer.Wait<GetAllAppointmentsResponse>();
        }

        [Fact]
        public void MeetingRequestReachesAttendeesAndOrganizerReadsIt()
        {
            CalendarInfo info = SignIn("olga@" + Domain, Host);
            // Tomorrow at 10:00 local time, so the hour-long slot runs 10:00 to 11:00 and lies in
            // the future.
            DateTime start = DateTime.Today.AddDays(1).AddHours(10);
            // RequiredAttendees is one semicolon-separated string with a trailing separator; the
            // loop below expects only ann and ben to receive the meeting, so the empty entry after
            // the last semicolon must add nobody.
            AppointmentRequestItem item = new AppointmentRequestItem
            {
                Subject = "Exchange review", Body = "Agenda", Location = "Room 2", StartTime = start, EndTime = start.AddHours(1),
                Importance = AppointmentImportance.High, RequiredAttendees = "ann@" + Domain + "; ben@" + Domain + ";"
            };
            TestObserver observer = new TestObserver();
            system.SendMeetingRequest(item, info, observer);
            Assert.True(observer.Wait<SendMeetingRequestResponse>().isSuccess);

            foreach (string who in new[] { "ann", "ben" })
            {
                // Assert.Single fails on zero or on more than one item, so a duplicate delivery to
                // an attendee is caught as well as a missing one.
                Microsoft.Exchange.WebServices.Data.Appointment meeting = Assert.Single(ExchangeStore.Find(who + "@" + Domain).Calendar);
                Assert.Equal("Exchange review", meeting.Subject);
                Assert.Equal(start, meeting.Start);
                // High on the EWS item shows that AppointmentImportance.High was carried over to
                // the EWS importance.
                Assert.Equal(Importance.High, meeting.Importance);
            }

            GetAllAppointmentsResponse response = GetAll(info);
            Assert.Equal(0, response.ErrorCode);
            Appointment found = Assert.Single(response.appointments);
            Assert.Equal("Exchange review", found.Subject);
            Assert.Equal(start, found.StartTime);
            // Duration is in minutes: the 10:00 to 11:00 request gives 60.
            Assert.Equal(60, found.Duration);
        }

        [Fact]
        public void InvitationDeliversTheFormattedBodyToEachOrToAll()
        {
            CalendarInfo info = SignIn("ivan@" + Domain, Host);
            foreach (bool individual in new[] { true, false })
            {
                // Each pass uses different recipients, so their inboxes start empty and
                // Assert.Single counts only that pass's message.
                List<string> recipients = individual
                    ? new List<string> { "cara@" + Domain, "dan@" + Domain }
                    : new List<string> { "eli@" + Domain, "fay@" + Domain };
                Mail mail = new Mail
                {
                    Subject = "Join us", Body = "Plan with us", MailType = MailType.Invitation, SenderName = "Ivan",
                    SenderEmailAddress = info.EmailAddress, FolderNane = "Team", ReceiverEmailAddressList = recipients
                };
                TestObserver observer = new TestObserver();
                // With individual true, each recipient gets a message of their own; with false,
                // one message is addressed to all of them.
                system.SendInvitation(mail, info, observer, individual);
                Assert.True(observer.Wait<SendInvitationResponse>().isSuccess);

                // The send pointed the logo at the attachment; the body is the one MailFormat makes.
                string body = new MailFormat().MailMessage(mail);
                Assert.Contains("cid:welletra-logo", body);
                foreach (string address in recipients)
                {
                    EmailMessage message = Assert.Single(ExchangeStore.Find(address).Inbox);
                    Assert.Equal(body, message.Body.Text);
                    // A per-recipient message names only that address in To; the shared message
                    // lists both recipients in the order given.
                    Assert.Equal(individual ? new List<string> { address } : recipients, message.ToRecipients);
                    Assert.Contains(message.Attachments, a => a.ContentId == "welletra-logo");
                }
            }
            // The sender's Sent Items hold two messages from the individual pass plus one from the
            // shared pass, which makes 3.
            Assert.Equal(3, ExchangeStore.Find(info.EmailAddress).SentItems.Count);
        }

        [Fact]
        public void AddressOutsideTheDomainNeedsTheRightServerName()
        {
            // vera's address is outside Domain, so the server has to come from ServerName, which
            // is wrong here.
            CalendarInfo info = SignIn("vera@elsewhere.test", "wrong." + Domain);
            GetAllAppointmentsResponse failed = GetAll(info);
            // The failure returns ErrorCode -1 with the tried server name in the message, and
            // AuthServerName stays unset.
            Assert.Equal(-1, failed.ErrorCode);
            Assert.Contains("wrong." + Domain, failed.ErrorMessage);
            Assert.Null(info.AuthServerName);

            // Correcting ServerName on the same CalendarInfo makes the retry succeed, and
            // AuthServerName then records the host that was used.
            info.ServerName = Host;
            Assert.Equal(0, GetAll(info).ErrorCode);
            Assert.Equal(Host, info.AuthServerName);
        }
    }
}
