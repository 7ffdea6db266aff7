using System.Collections.Generic;
using LibAppSettings;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// Outlook cannot start here (Mono has no COM), so its jobs end in their own "not found" paths.
    /// </summary>
    public class OutlookTests
    {
        [Fact]
        public void AppointmentsReportThatOutlookCouldNotStart()
        {
            const string userId = "outlook-tests-user";
            CalendarInfo info = new CalendarInfo { CalendarType = (int)CalendarType.Outlook, EmailAddress = "me@outlook-tests.example", CalendarDisplayName = "Outlook" };
            WelletraSystem system = WelletraSystem.Instance();
            system.UserId = userId;
            system.UpdateUserSettings(new UserSettings { WelletraUserID = userId, CalendarInfoList = new List<CalendarInfo>(), FolderInfos = new List<FolderInfo>() });
            system.AddCalendarInfo(info);
            system.SetDefaultCalendarInfo(info);

            // 20 tries two seconds apart before giving up.
            TestObserver observer = new TestObserver();
            system.GetAllAppointments(observer, info);
            GetAllAppointmentsResponse response = observer.Wait<GetAllAppointmentsResponse>(120);

            Assert.Equal(-1, response.ErrorCode);
            Assert.Equal("Could not initialize Microsoft Outlook", response.ErrorMessage);
        }
    }
}
