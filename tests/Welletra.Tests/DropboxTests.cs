/*
 * These tests drive shared cloud folders through WelletraSystem: connecting an account, publishing
 * a user's availability to folders, and finding common free time. SignIn sets the storage account
 * from the user's name, clears the saved token pair, authorizes and connects, so later calls act
 * as that user. SetCalendar fills the system's block list for the day two days ahead, as a
 * calendar sync would. Synchronize then publishes that list to a folder's availability database,
 * and Members reads the database back. The calls must run in that order, because Synchronize
 * publishes whatever calendar was set last for the user signed in last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibAppSettings;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// Shared cloud folders through WelletraSystem, against the storage stand-in kept in a temp
    /// folder with the shared folders Alpha, Beta and Gamma.
    /// </summary>
    public class DropboxTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "dropbox-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Local midnight two days ahead; every hour passed to SetCalendar is counted from it.
        /// </summary>
        private readonly DateTime day = DateTime.Today.AddDays(2);
        private readonly WelletraSystem system = WelletraSystem.Instance();

        public DropboxTests()
        {
            foreach (string folder in new[] { "Alpha", "Beta", "Gamma" })
            {
                Directory.CreateDirectory(Path.Combine(root, folder));
            }
            // The three folders exist before the variable points the storage at root, so every
            // connect lists Alpha, Beta and Gamma.
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ROOT", root);
        }

        public void Dispose()
        {
            // SignIn sets the account and name variables, so they are cleared here as well as the
            // root.
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ROOT", null);
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ACCOUNT", null);
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_NAME", null);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// An error code of 0 means the connect succeeded; the tests treat any other value as a
        /// failure.
        /// </summary>
        private int Connect(UserSettings settings)
        {
            return TestObserver.Run<DropboxApiCreateResponse>(o => system.CreateDropboxApi(settings, o)).ErrorCode;
        }

        /// <summary>Signs in as the user and connects that user's storage account.</summary>
        private UserSettings SignIn(string name)
        {
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ACCOUNT", name.ToLower() + "@dropbox.test");
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_NAME", name);
            UserSettings settings = new UserSettings { WelletraUserID = "dropbox-" + name, FolderInfos = new List<FolderInfo>() };
            system.UserId = settings.WelletraUserID;
            system.UpdateUserSettings(settings);
            // Clearing the saved pair makes InitializeAuthorization approve a new one for the
            // account now in the variables.
            system.SetAccessToken(null, null);
            Assert.True(system.InitializeAuthorization());
            Assert.Equal(0, Connect(settings));
            return settings;
        }

        /// <summary>The calendar as AutoSynchronizer sets it, busy at the given hours.</summary>
        private void SetCalendar(params double[] busyHours)
        {
            // Hours come in start/end pairs. SetCalendar(10, 11) gives one block from 10:00 to
            // 11:00 on day. An odd count throws IndexOutOfRangeException at busyHours[i + 1].
            system.CalendarType = CalendarType.Google;
            List<TimeSlot> blocks = new List<TimeSlot>();
            for (int i = 0; i < busyHours.Length; i += 2)
            {
                blocks.Add(new TimeSlot { StartTime = day.AddHours(busyHours[i]), EndTime = day.AddHours(busyHours[i + 1]) });
            }
            system.SetBlockList(blocks);
            system.SetAppointmentList(new List<TimeSlot>());
            // Working hours are 540 to 1020 minutes, which the published entry shows as
            // LocalStartTimeInMinute and LocalEndTimeInMinute.
            system.SetWorkingHour(new WorkingHour { StartTimeInMinute = 9 * 60, EndTimeInMinute = 17 * 60 });
        }

        /// <summary>
        /// The index follows GetDropboxSharedFolderList, which is 0 Alpha, 1 Beta, 2 Gamma. The
        /// folder's database is searched and loaded into that entry before its members are
        /// returned.
        /// </summary>
        private List<MemberInfo> Members(int index)
        {
            string path = system.GetDropboxSharedFolderList()[index].FullPath;
            byte[] data = TestObserver.Run<SearchAvailabilityDatabaseResponse>(o => system.SearchAvailablilityDatabase(path, o)).data;
            system.UpdateSharedFolderWithAvailabilityInfo(data, index);
            return system.GetDropboxSharedFolderList()[index].MemberInfo;
        }

        [Fact]
        public void ConnectListsSharedFoldersAndReconnectsOnlyWithAValidPair()
        {
            UserSettings settings = SignIn("Ann");
            Assert.Equal("ann@dropbox.test", settings.DropboxEmailAddress);
            Assert.Equal("Ann", settings.DropboxDisplayName);
            Assert.Equal(new[] { "/Alpha", "/Beta", "/Gamma" }, system.GetDropboxSharedFolderList().Select(f => f.FullPath));
            Assert.All(system.GetDropboxSharedFolderList(), f => Assert.True(f.IsShared && !f.HasAvailabilityDatabase));
            // Indices come back in folder-list order, not in the order of the names: Gamma and
            // Alpha give 0 and 2.
            Assert.Equal(new List<int> { 0, 2 }, system.GetNetworkSharedFolderIndices(new List<string> { "Gamma", "Alpha" }));

            // The saved pair stays Ann's whichever account the browser would now approve.
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ACCOUNT", "other@dropbox.test");
            // Reconnecting with Ann's saved pair still yields Ann's address, even though the
            // account variable now names another user.
            system.SetAccessToken(settings.SecretKey, settings.Token);
            UserSettings again = new UserSettings();
            Assert.Equal(0, Connect(again));
            Assert.Equal("ann@dropbox.test", again.DropboxEmailAddress);

            // Connecting fails both with no saved pair and with a token the storage does not know.
            system.SetAccessToken(null, null);
            Assert.NotEqual(0, Connect(new UserSettings()));
            system.SetAccessToken(settings.SecretKey, "unknown");
            Assert.NotEqual(0, Connect(new UserSettings()));
        }

        [Fact]
        public void SynchronizePublishesTheUsersEntryToOneFolder()
        {
            SignIn("Ann");
            SetCalendar(10, 11);
            // Beta has no entries before the sync and exactly one, Ann's, after it.
            Assert.Empty(Members(1));
            Assert.True(TestObserver.Run<SynchronizeResponse>(o => system.Synchronize(1, o)).isSynchronized);

            MemberInfo ann = Assert.Single(Members(1));
            Assert.True(ann.IsLoggedIn && ann.AvailablityStatus);
            // A tuple compares all four fields at once: Ann's working day is 540 to 1020 minutes.
            Assert.Equal(("ann@dropbox.test", "Ann", 9 * 60, 17 * 60), (ann.EmailAddress, ann.Name, ann.LocalStartTimeInMinute, ann.LocalEndTimeInMinute));
            Assert.Equal(day.AddHours(10).ToUniversalTime(), Assert.Single(ann.BlockSlots).StartTime);
            // The 10:00–11:00 block, in UTC, splits the free time: one free slot ends at 10:00 and
            // another starts at 11:00.
            Assert.Contains(ann.FreeSlots, s => s.EndTime == day.AddHours(10).ToUniversalTime());
            Assert.Contains(ann.FreeSlots, s => s.StartTime == day.AddHours(11).ToUniversalTime());
        }

        [Fact]
        public void SynchronizeNetworkPublishesSelectedGroupsAndLeavesRemovedOnes()
        {
            SignIn("Ann");
            SetCalendar(10, 11);
            // Gamma and Alpha each get Ann's entry before the network sync.
            Assert.True(TestObserver.Run<SynchronizeResponse>(o => system.Synchronize(2, o)).isSynchronized);
            Assert.True(TestObserver.Run<SynchronizeResponse>(o => system.Synchronize(0, o)).isSynchronized);

            // The network sync publishes to Alpha and Beta and takes Ann out of Gamma. Both
            // groupCount and syncGroupCount come back as 2.
            system.SelectedGroupList = new List<int> { 0, 1 };
            system.RemovedGroupList = new List<int> { 2 };
            SynchronizeNetworkResponse response = TestObserver.Run<SynchronizeNetworkResponse>(o => system.SynchronizeNetwork(o));
            Assert.Equal((2, 2), (response.groupCount, response.syncGroupCount));

            // Alpha's stored block slot is read back and still splits the free time.
            MemberInfo alpha = Assert.Single(Members(0));
            Assert.Equal(day.AddHours(10).ToUniversalTime(), Assert.Single(alpha.BlockSlots).StartTime);
            Assert.Contains(alpha.FreeSlots, s => s.StartTime == day.AddHours(11).ToUniversalTime());
            Assert.Equal("ann@dropbox.test", Assert.Single(Members(1)).EmailAddress);
            // Gamma ends with no members, but its availability database still exists.
            Assert.Empty(Members(2));
            Assert.True(system.GetDropboxSharedFolderList()[2].HasAvailabilityDatabase);
        }

        [Fact]
        public void FindSchedulesGivesCommonFreeTimesOfTheSelectedMembers()
        {
            SignIn("Ann");
            SetCalendar(10, 11);
            TestObserver.Run<SynchronizeResponse>(o => system.Synchronize(0, o));
            SignIn("Bob");
            // Bob is busy 10:30–12:00, 14:00–14:15 and 15:00–16:30.
            SetCalendar(10.5, 12, 14, 14.25, 15, 16.5);
            TestObserver.Run<SynchronizeResponse>(o => system.Synchronize(0, o));

            // Every member entry in Alpha, Ann's and Bob's, is selected for the search.
            foreach (MemberInfo member in Members(0))
            {
                member.IsSelected = true;
            }
            DateTime start = day.ToUniversalTime();
            // This searches one day from day's start in UTC, with 60 and 0 as the last two
            // numbers. Joined, the busy times are 10–12 (Ann's 10–11 with Bob's 10:30–12),
            // 14–14:15 and 15–16:30. Within 9–17 that leaves 9–10, 12–14, 14:15–15 (45 min) and
            // 16:30–17 (30 min). Only the two slots of 60 minutes or more are expected.
            FindSchedulesResponse response = TestObserver.Run<FindSchedulesResponse>(o => system.FindSchedules(start, start.AddDays(1), 60, 0, o));

            // Free 9-10, 12-14, 14:15-15 and 16:30-17 inside working hours; the last two are short.
            Assert.Equal(new[] { (9.0, 10.0), (12.0, 14.0) }, response.schedules.Select(s => ((s.StartTime - start).TotalHours, (s.EndTime - start).TotalHours)));
            // The schedules come back with UTC kind.
            Assert.All(response.schedules, s => Assert.Equal(DateTimeKind.Utc, s.StartTime.Kind));
        }
    }
}
