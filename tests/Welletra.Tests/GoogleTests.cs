/*
 * Checks the Google calendar path of WelletraSystem. SignIn resets the fixed user's settings with
 * empty calendar and folder lists and makes the organizer's Google account the default. Each test
 * then runs a command through a TestObserver and blocks for its response. One test sends a meeting
 * request and reads it back with GetAllAppointments; the other shows that an account with an empty
 * address fails to log in.
 */
using System;
using System.Collections.Generic;
using LibAppSettings;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// The Google calendar back end, against the stand-in for Google's calendar service.
    /// </summary>
    public class GoogleTests
    {
        private const string UserId = "google-tests-user";
        private const string Organizer = "organizer@google-tests.example";

        private static CalendarInfo GoogleInfo(string address)
        {
            // Every call returns a new CalendarInfo, and the tests pass these new instances rather
            // than the one registered by SignIn.
            return new CalendarInfo { CalendarType = (int)CalendarType.Google, EmailAddress = address, Password = "secret" };
        }

        // Signs in a user whose default calendar is the organizer's Google calendar.
        private static WelletraSystem SignIn()
        {
            WelletraSystem system = WelletraSystem.Instance();
            system.UserId = UserId;
            // A new UserSettings with empty calendar and folder lists is passed, so the
            // organizer's account is added to a clean list.
            system.UpdateUserSettings(new UserSettings { WelletraUserID = UserId, CalendarInfoList = new List<CalendarInfo>(), FolderInfos = new List<FolderInfo>() });
            CalendarInfo info = GoogleInfo(Organizer);
            system.AddCalendarInfo(info);
            system.SetDefaultCalendarInfo(info);
            return system;
        }

        private static GetAllAppointmentsResponse GetAllAppointments(WelletraSystem system, CalendarInfo info)
        {
            TestObserver observer = new TestObserver();
            system.GetAllAppointments(observer, info);
            return observer.Wait<GetAllAppointmentsResponse>();
        }

        [Fact]
        public void MeetingRequestIsReadBackFromTheCalendar()
        {
            WelletraSystem system = SignIn();
            // Tomorrow at 10:00 local time, ending at 11:00.
            DateTime start = DateTime.Today.AddDays(1).AddHours(10);
            AppointmentRequestItem item = new AppointmentRequestItem
            {
                Subject = "Google planning",
                Body = "Agenda",
                Location = "Room 1",
                StartTime = start,
                EndTime = start.AddHours(1),
                RequiredAttendees = "guest@google-tests.example;"
            };

            TestObserver observer = new TestObserver();
            system.SendMeetingRequest(item, GoogleInfo(Organizer), observer);
            Assert.True(observer.Wait<SendMeetingRequestResponse>().isSuccess);

            GetAllAppointmentsResponse response = GetAllAppointments(system, GoogleInfo(Organizer));
            Assert.Equal(0, response.ErrorCode);
            // The predicate form of Assert.Single allows other appointments on the organizer's
            // calendar, but it fails if none or more than one have this subject.
            Appointment meeting = Assert.Single(response.appointments, a => a.Subject == "Google planning");
            Assert.Equal("Agenda", meeting.Body);
            Assert.Equal(start, meeting.StartTime);
            // EndTime is compared exactly, so the one-hour span must come back unchanged.
            Assert.Equal(start.AddHours(1), meeting.EndTime);
        }

        [Fact]
        public void AccountWithoutAddressFailsToLogIn()
        {
            // An empty address fails at login: ErrorCode -1, the exact text "Login Fail." and a
            // null appointment list rather than an empty one.
            GetAllAppointmentsResponse response = GetAllAppointments(SignIn(), GoogleInfo(""));
            Assert.Equal(-1, response.ErrorCode);
            Assert.Equal("Login Fail.", response.ErrorMessage);
            Assert.Null(response.appointments);
        }
    }
}
