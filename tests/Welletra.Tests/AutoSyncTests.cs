/*
 * These tests drive the WelletraSystem instance through a manual sync and through auto sync with
 * no usable settings. The constructor builds a fresh storage folder holding SyncTeam and names it
 * through the WELLETRA_STORAGE_* variables. It then signs the user in with business hours of 9 to
 * 17, turns auto sync on and registers an observer that collects what would reach the main screen.
 * Dispose stops auto sync, signs out, clears the variables and deletes the folder. The first test
 * must send its meeting and connect storage before starting the sync, because the sync reads the
 * calendar and publishes to the connected storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LibAppSettings;
using LibNotifier;
using WelletraController;
using Xunit;

namespace Welletra.Tests
{
    /// <summary>
    /// Manual and automatic sync through AutoSynchronizer, for a signed-in user with a Google
    /// default calendar and one selected shared folder in the storage stand-in.
    /// </summary>
    public class AutoSyncTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder under the
        /// temp path, and Dispose removes that folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "autosync-tests-" + Guid.NewGuid().ToString("N"));
        private readonly WelletraSystem system = WelletraSystem.Instance();
        private readonly TestObserver mainScreen = new TestObserver();
        private readonly UserSettings settings;

        public AutoSyncTests()
        {
            // SyncTeam is the only shared folder the storage account sees; the account address and
            // display name come from the next two variables.
            Directory.CreateDirectory(Path.Combine(root, "SyncTeam"));
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ROOT", root);
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ACCOUNT", "sync@dropbox.test");
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_NAME", "Sync User");

            // Business hours are minutes after midnight: 9 * 60 = 540 and 17 * 60 = 1020, so 09:00
            // to 17:00.
            settings = new UserSettings
            {
                WelletraUserID = "autosync-user",
                BusinessHour = new BusinessHour { StartTime = 9 * 60, EndTime = 17 * 60 },
                FolderInfos = new List<FolderInfo> { new FolderInfo { FolderName = "SyncTeam", IsSelected = true, Members = new List<FolderMember>() } }
            };
            // The user id and signed-in flag are set before the settings are handed over and auto
            // sync is switched on.
            system.UserId = settings.WelletraUserID;
            system.LoggedIn = true;
            system.UpdateUserSettings(settings);
            system.SetAutoSyncStatus(true);
            system.SetMainScreenNotificationObserver(mainScreen);
        }

        public void Dispose()
        {
            // Auto sync is stopped first, so no timer tick runs while the storage variables are
            // cleared and the folder is deleted.
            system.StopAutoSync();
            system.LoggedIn = false;
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ROOT", null);
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_ACCOUNT", null);
            Environment.SetEnvironmentVariable("WELLETRA_STORAGE_NAME", null);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Post does not run the callback at once: it queues a thread-pool item that blocks on
        /// Release. Every completion posted here therefore waits until the test calls Release.Set.
        /// Send is not overridden and keeps the base behaviour of running inline.
        /// </summary>
        private class HeldContext : SynchronizationContext
        {
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback callback, object state)
            {
                ThreadPool.QueueUserWorkItem(_ => { Release.Wait(); callback(state); });
            }
        }

        /// <summary>
        /// Takes a snapshot under a lock on the list, so assertions can enumerate it while
        /// notifications are still being added.
        /// </summary>
        private List<object> Received()
        {
            lock (mainScreen.Received) return mainScreen.Received.ToList();
        }

        [Fact]
        public void ManualSyncPublishesTheCalendarsFreeTimes()
        {
            // Sending the meeting through this Google calendar, and then making it the default,
            // gives the sync a busy block to read.
            CalendarInfo google = new CalendarInfo { CalendarType = (int)CalendarType.Google, EmailAddress = "autosync@gmail.test", Password = "pw" };
            system.AddCalendarInfo(google);
            system.SetDefaultCalendarInfo(google);
            // The meeting is tomorrow from 10:00 to 11:00 local time, inside the 9-to-17 business
            // hours.
            DateTime start = DateTime.Today.AddDays(1).AddHours(10);
            AppointmentRequestItem meeting = new AppointmentRequestItem { Subject = "Sync planning", Body = "", StartTime = start, EndTime = start.AddHours(1), RequiredAttendees = "" };
            Assert.True(TestObserver.Run<SendMeetingRequestResponse>(o => system.SendMeetingRequest(meeting, google, o)).isSuccess);
            // Clearing the saved token pair makes InitializeAuthorization approve a new one.
            // CreateDropboxApi then connects storage, and an error code of 0 means success.
            system.SetAccessToken(null, null);
            Assert.True(system.InitializeAuthorization());
            Assert.Equal(0, TestObserver.Run<DropboxApiCreateResponse>(o => system.CreateDropboxApi(settings, o)).ErrorCode);

            // Command completions reach this thread's context, as they reach a client's UI thread:
            // held back until the second start has been refused.
            SynchronizationContext context = SynchronizationContext.Current;
            HeldContext held = new HeldContext();
            SynchronizationContext.SetSynchronizationContext(held);
            // The first start returns true; the second returns false because that sync is still
            // running. Its completions are held by HeldContext, so it cannot have finished before
            // the second call.
            Assert.True(system.StartManualSync());
            Assert.False(system.StartManualSync());
            SynchronizationContext.SetSynchronizationContext(context);
            held.Release.Set();
            // The appointments are handed on after the network sync has started, so they may
            // arrive before or after its completion.
            Func<object, bool> appointments = o => o is List<Appointment> list && list.Any(a => a.Subject == "Sync planning");
            // Polls for up to 600 × 100 ms = 60 s, until the sync has stopped and the meeting's
            // appointment list has been received.
            for (int i = 0; i < 600 && (system.IsSynchronizing || !Received().Any(appointments)); i++) Thread.Sleep(100);
            Assert.Contains(Received(), o => appointments(o));
            Assert.Contains("Welletra Sync completed...", Received());
            Assert.False(system.IsSynchronizing);

            // Reads SyncTeam's availability database back into the folder list, so the member
            // entry the sync published can be inspected.
            int index = system.GetNetworkSharedFolderIndices(new List<string> { "SyncTeam" }).Single();
            byte[] data = TestObserver.Run<SearchAvailabilityDatabaseResponse>(o => system.SearchAvailablilityDatabase("/SyncTeam", o)).data;
            system.UpdateSharedFolderWithAvailabilityInfo(data, index);
            MemberInfo member = system.GetDropboxSharedFolderList()[index].MemberInfo.Single(m => m.EmailAddress == "sync@dropbox.test");
            Assert.NotEmpty(member.FreeSlots);
            // A slot overlaps the meeting when it starts before 11:00 and ends after 10:00, both
            // in UTC; no free slot may do that.
            Assert.DoesNotContain(member.FreeSlots, s => s.StartTime < start.AddHours(1).ToUniversalTime() && s.EndTime > start.ToUniversalTime());
        }

        /// <summary>
        /// Reaches the private synchronizer field and its timerAutoSync by reflection. If either
        /// field is renamed, GetField returns null and the test fails with a
        /// NullReferenceException.
        /// </summary>
        private System.Timers.Timer AutoSyncTimer()
        {
            object synchronizer = typeof(WelletraSystem).GetField("synchronizer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(system);
            return (System.Timers.Timer)typeof(AutoSynchronizer).GetField("timerAutoSync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(synchronizer);
        }

        [Fact]
        public void WithoutSettingsOrASelectedFolderNothingIsFetchedAndTheTimerRunsOn()
        {
            settings.FolderInfos[0].IsSelected = false;
            // As on a first run: no settings yet, then new ones with auto sync on.
            system.UninitializeSettings();
            // Both starts still return true with no settings, and the auto sync timer stays
            // enabled.
            Assert.True(system.StartAutoSync());
            Assert.True(system.StartManualSync());
            Assert.True(AutoSyncTimer().Enabled);

            system.UpdateUserSettings(settings);
            Assert.True(system.StartManualSync());
            // Waits one second, then checks that nothing reached the main screen and no sync is
            // left running.
            Thread.Sleep(1000);
            Assert.Empty(mainScreen.Received);
            Assert.False(system.IsSynchronizing);
            Assert.True(AutoSyncTimer().Enabled);
        }
    }
}
