/*
 * Exercises WelletraSystem's settings handling. It covers saving and reloading the settings file
 * under the common application data folder, and the calendar-source list with one default and one
 * last-active entry per type. It also covers folder member profiles, cancelling a command, and
 * saving on Uninitialize. SignIn sets UserId and replaces that user's settings with an empty
 * folder list. Tests that need a user who has no settings yet use a new GUID-based id instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LibAppSettings;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// This is the file the settings are written to; the first test checks that it exists after
        /// the setters run.
        /// </summary>
        static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Welletra", "welletraSettings");

        static WelletraSystem SignIn(string userId)
        {
            WelletraSystem system = WelletraSystem.Instance();
            system.UserId = userId;
            system.UpdateUserSettings(new UserSettings { WelletraUserID = userId, FolderInfos = new List<FolderInfo>() });
            return system;
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            WelletraSystem system = SignIn("settings-user");
            system.GetUserSettings().DropboxDisplayName = "Settings User";
            // An interval of 0 is not kept: after the reload the interval reads 30.
            system.SetAutoSyncInterval(0);
            // True here comes back as IsAutoSyncDisable true, so it turns auto sync off; the test
            // sets it back to false at the end because the saved file outlives the test.
            system.SetAutoSyncStatus(true);
            system.SetRememberMe(true);
            Assert.True(File.Exists(SettingsFile));

            // UninitializeSettings drops the in-memory settings, so GetAppSettings returns null
            // and LoadSettings has to read every value back from the file.
            system.UninitializeSettings();
            Assert.Null(system.GetAppSettings());

            system.LoadSettings();
            Assert.Equal(30, system.GetAppSettings().AutoSyncInterval);
            Assert.True(system.GetAppSettings().IsAutoSyncDisable);
            Assert.True(system.GetUserSettings().RememberMe);
            Assert.Equal("Settings User", system.GetUserSettings().DropboxDisplayName);
            system.SetAutoSyncStatus(false);
        }

        [Fact]
        public void CalendarSourcesKeepOneDefaultAndOneLastActivePerType()
        {
            WelletraSystem system = SignIn("calendar-user");
            int google = (int)CalendarType.Google, exchange = (int)CalendarType.ExchangeServer;
            system.AddCalendarInfo(new CalendarInfo { CalendarType = google, EmailAddress = "a@example.test", Password = "old" });
            system.AddCalendarInfo(new CalendarInfo { CalendarType = google, EmailAddress = "b@example.test" });
            system.AddCalendarInfo(new CalendarInfo { CalendarType = exchange, EmailAddress = "c@example.test" });
            system.AddCalendarInfo(new CalendarInfo { CalendarType = google, EmailAddress = "A@example.test", Password = "new" });
            Assert.Equal(3, system.GetUserSettings().CalendarInfoList.Count);

            // The default is looked up by type and address; the second call moves the single
            // default to the Exchange entry.
            system.SetDefaultCalendarInfo(new CalendarInfo { CalendarType = google, EmailAddress = "a@example.test" });
            system.SetDefaultCalendarInfo(new CalendarInfo { CalendarType = exchange, EmailAddress = "c@example.test" });
            Assert.Equal("c@example.test", system.GetDefaultCalendarInfo().EmailAddress);
            // Each type keeps its own last-active source, so Google still points at the a entry,
            // which now holds the new password.
            Assert.Equal("new", system.GetLastActiveCalendarSourceByType(google).Password);
            Assert.Equal("c@example.test", system.GetLastActiveCalendarSourceByType(exchange).EmailAddress);
            // A type with no source returns an object whose EmailAddress is null, not a null
            // object.
            Assert.Null(system.GetLastActiveCalendarSourceByType((int)CalendarType.Outlook).EmailAddress);

            // Making b the default also makes it Google's last-active entry, and both Google
            // sources stay in the list.
            system.SetDefaultCalendarInfo(new CalendarInfo { CalendarType = google, EmailAddress = "b@example.test" });
            Assert.Equal("b@example.test", system.GetLastActiveCalendarSourceByType(google).EmailAddress);
            Assert.Equal(2, system.GetCalendarListByType(google).Count);

            // Removal matches the address without regard to case and returns false when nothing
            // matched; removing b, the default, leaves no default.
            Assert.True(system.RemoveCalendarInfo("B@example.test"));
            Assert.False(system.RemoveCalendarInfo("b@example.test"));
            Assert.Null(system.GetDefaultCalendarInfo());
        }

        [Fact]
        public void MemberInformationAddsTheFolderProfileAndItsMembers()
        {
            WelletraSystem system = SignIn("member-user");
            // A FullPath of "/Team" becomes FolderName "Team" without the leading slash.
            SharedItemInfo item = new SharedItemInfo { FullPath = "/Team" };
            item.MemberInfo.Add(new MemberInfo { Name = "Ann", EmailAddress = "ann@example.test" });
            system.UpdateMemberInformation(item);
            item.MemberInfo[0].Name = "Ann B";
            item.MemberInfo.Add(new MemberInfo { Name = "Bob", EmailAddress = "bob@example.test" });
            // A second update with the same path replaces the members of the existing profile
            // instead of adding a second folder, giving the renamed Ann and then Bob.
            system.UpdateMemberInformation(item);

            FolderInfo folder = Assert.Single(system.GetUserSettings().FolderInfos);
            Assert.Equal("Team", folder.FolderName);
            Assert.Equal(new[] { "Ann B", "Bob" }, folder.Members.ConvertAll(m => m.DisplayName));
        }

        [Fact]
        public void AUserWithoutSettingsKeepsItsFolderProfileAndCalendar()
        {
            WelletraSystem system = WelletraSystem.Instance();
            SharedItemInfo item = new SharedItemInfo { FullPath = "/Team" };
            item.MemberInfo.Add(new MemberInfo { Name = "Ann", EmailAddress = "ann@example.test" });

            // A new GUID user id has no saved settings, so UpdateMemberInformation must create
            // them.
            system.UserId = "folder-user-" + Guid.NewGuid().ToString("N");
            system.UpdateMemberInformation(item);
            Assert.Equal("Ann", Assert.Single(Assert.Single(system.GetUserSettings().FolderInfos).Members).DisplayName);

            system.UserId = "calendar-first-user-" + Guid.NewGuid().ToString("N");
            // This second new user gets settings from AddCalendarInfo first, and the later member
            // update adds the folder profile to them.
            system.AddCalendarInfo(new CalendarInfo { CalendarType = (int)CalendarType.Google, EmailAddress = "first@example.test" });
            Assert.Equal("first@example.test", Assert.Single(system.GetUserSettings().CalendarInfoList).EmailAddress);
            system.UpdateMemberInformation(item);
            Assert.Equal("Team", Assert.Single(system.GetUserSettings().FolderInfos).FolderName);
        }

        [Fact]
        public void CancelStopsACommandAndTheNextOneRuns()
        {
            WelletraSystem system = SignIn("cancel-user");
            // Check is set to Cancel before FindSchedules starts, so that command stops.
            system.Check = State.Cancel;
            system.FindSchedules(DateTime.UtcNow, DateTime.UtcNow.AddDays(1), 30, 0, new TestObserver());

            // The controller sets the state back once the cancelled command has ended.
            DateTime limit = DateTime.Now.AddSeconds(30);
            // Checks every 50 ms for up to 30 seconds; the exception filter lets the assertion
            // failure through once the limit has passed.
            while (true)
            {
                try { Assert.Equal(State.None, system.Check); break; }
                catch (Exception) when (DateTime.Now < limit) { Thread.Sleep(50); }
            }

            TestObserver next = new TestObserver();
            // Any response to the next command, even a failed login, shows that the controller
            // accepts work again.
            system.LoginToWelletraServer("nobody", "none", next);
            Assert.NotNull(next.Wait<WelletraLoginResponse>());
        }

        [Fact]
        public void UninitializeSaves()
        {
            WelletraSystem system = SignIn("close-user");
            system.GetUserSettings().DropboxEmailAddress = "close@example.test";
            // Uninitialize saves the settings, so LoadSettings restores the address that was set
            // directly on the settings object.
            system.Uninitialize();
            system.LoadSettings();
            Assert.Equal("close@example.test", system.GetUserSettings().DropboxEmailAddress);
        }
    }
}
