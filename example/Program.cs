/*
 * Runs the whole client flow once from the console, in a fixed order: register, sign in, save
 * settings, connect the storage account, pick a calendar, mark the first shared folder, sync, read
 * that folder's availability, select its members and find common times. Each asynchronous command
 * goes through Run, which gives it a fresh Waiter as observer and blocks until the Waiter is
 * signalled. The kept response is then cast to the type the step expects. Exit code 1 means a step
 * failed or the dialog was cancelled; 0 means the flow reached the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LibAppSettings;
using LibNotifier;
using Welletra.UI;
using WelletraController;

namespace WelletraExample
{
    /// <summary>
    /// Does the desktop client's part against the stand-ins: signs in, connects the storage
    /// account, picks a calendar, publishes availability to a shared folder and finds common times.
    /// Arguments: user id, password, address.
    /// </summary>
    static class Program
    {
        /// <summary>Waits for one command: keeps its responses until notifyComplete.</summary>
        class Waiter : IObserver, IProgress
        {
            /// <summary>
            /// Once set, a ManualResetEvent stays set, so a Waiter serves only one command; Run and
            /// the sync step each create a new one.
            /// </summary>
            readonly ManualResetEvent done = new ManualResetEvent(false);
            object last;
            /// <summary>
            /// Strings are only printed. Any other notice is kept as the response, so the last
            /// non-string notice wins. The sync step has no notifyComplete, so the completion
            /// string is its signal.
            /// </summary>
            public void Update(object obj = null) { if (!(obj is string)) last = obj; Console.WriteLine("  < " + (obj is string ? obj : obj?.GetType().Name)); if ("Welletra Sync completed...".Equals(obj)) done.Set(); }
            public void updateProgress(object aObject) { }
            public void notifyComplete(object aObject) { done.Set(); }
            /// <summary>
            /// After two minutes without a signal it returns anyway, with whatever was kept or
            /// null; `as` also gives null when the kept object is of another type.
            /// </summary>
            public T Wait<T>() where T : class { done.WaitOne(TimeSpan.FromMinutes(2)); return last as T; }
        }

        /// <summary>
        /// A new Waiter per command keeps one command's responses from being read as another's.
        /// </summary>
        static T Run<T>(Action<IObserver> command) where T : class
        {
            Waiter waiter = new Waiter();
            command(waiter);
            return waiter.Wait<T>();
        }

        [STAThread]
        static int Main(string[] args)
        {
            // Missing arguments fall back to fixed defaults, position by position.
            string userId = args.Length > 0 ? args[0] : "example";
            string password = args.Length > 1 ? args[1] : "secret";
            string email = args.Length > 2 ? args[2] : "example@localhost";
            WelletraSystem system = WelletraSystem.Instance();

            // The registration result is only printed; whether the run goes on depends on the
            // sign-in below.
            WelletraRegisterResponse registered = Run<WelletraRegisterResponse>(o => system.RegisterToWelletraServer(userId, password, email, o));
            Console.WriteLine("register: " + registered.IsRegistered + " " + registered.ErrorMessage);
            WelletraLoginResponse login = Run<WelletraLoginResponse>(o => system.LoginToWelletraServer(userId, password, o));
            Console.WriteLine("sign in: " + login.IsAuthenticated + " " + login.ErrorMessage);
            if (!login.IsAuthenticated) { return 1; }

            system.UserId = userId;
            system.LoggedIn = true;
            // Saved settings are reused. Otherwise new ones get business hours in minutes from
            // midnight: 9 * 60 = 540 to 17 * 60 = 1020, that is 9:00 to 17:00.
            UserSettings settings = system.GetUserSettings() ?? new UserSettings
            {
                WelletraUserID = userId,
                WelletraPassword = password,
                FolderInfos = new List<FolderInfo>(),
                BusinessHour = new BusinessHour { StartTime = 9 * 60, EndTime = 17 * 60 }
            };
            system.UpdateUserSettings(settings);
            system.SaveSettings();

            Console.WriteLine("authorization started: " + system.InitializeAuthorization());
            DropboxApiCreateResponse created = Run<DropboxApiCreateResponse>(o => system.CreateDropboxApi(settings, o));
            Console.WriteLine("storage account: code " + created.ErrorCode + ", " + settings.DropboxDisplayName + " <" + settings.DropboxEmailAddress + ">");
            List<SharedItemInfo> folders = system.GetDropboxSharedFolderList();
            folders.ForEach(f => Console.WriteLine("shared folder: " + f.FullPath + (f.HasAvailabilityDatabase ? " (has availability)" : "")));
            // Later steps index folders[0], so the flow stops here when there is no shared folder.
            if (created.ErrorCode != 0 || folders.Count == 0) { return 1; }

            LoadMeetingUI picker = new LoadMeetingUI();
            if (picker.ShowDialog() != DialogResult.OK) { return 1; }
            CalendarInfo calendar = picker.GetCalendarInfo();
            system.AddCalendarInfo(calendar);
            system.SetDefaultCalendarInfo(calendar);
            Console.WriteLine("calendar: " + (CalendarType)calendar.CalendarType + " " + calendar.EmailAddress);
            // This thread waits for the commands below instead of running a message loop, so their
            // completions must not be posted to it.
            SynchronizationContext.SetSynchronizationContext(null);

            // The first character of the path is dropped, so "/Team" gives "Team".
            string folderName = folders[0].FullPath.Substring(1);
            // An entry with that name from earlier settings is reused rather than added a second
            // time.
            FolderInfo selected = settings.FolderInfos.FirstOrDefault(f => f.FolderName == folderName);
            if (selected == null)
            {
                selected = new FolderInfo { FolderName = folderName, Members = new List<FolderMember>() };
                settings.FolderInfos.Add(selected);
            }
            // The folder is marked and saved before the manual sync starts.
            selected.IsSelected = true;
            system.SaveSettings();

            // This Waiter gets main-screen notices and is released by the sync-completed string.
            Waiter sync = new Waiter();
            system.SetMainScreenNotificationObserver(sync);
            Console.WriteLine("manual sync started: " + system.StartManualSync());
            sync.Wait<object>();

            int index = system.GetNetworkSharedFolderIndices(new List<string> { folderName })[0];
            SearchAvailabilityDatabaseResponse found = Run<SearchAvailabilityDatabaseResponse>(o => system.SearchAvailablilityDatabase(folders[index].FullPath, o));
            system.UpdateSharedFolderWithAvailabilityInfo(found.data, index);
            // Every member is selected, so the search below includes all of them.
            foreach (MemberInfo member in folders[index].MemberInfo)
            {
                member.IsSelected = true;
                Console.WriteLine("member: " + member.Name + " <" + member.EmailAddress + ">");
            }

            // Searches from now to seven days ahead for slots of at least 60 minutes. A null
            // response prints nothing.
            FindSchedulesResponse schedules = Run<FindSchedulesResponse>(o => system.FindSchedules(DateTime.UtcNow, DateTime.UtcNow.AddDays(7), 60, index, o));
            foreach (TimeSlot slot in schedules?.schedules ?? new List<TimeSlot>())
            {
                Console.WriteLine("common time: " + slot.StartTime.ToLocalTime() + " - " + slot.EndTime.ToLocalTime());
            }

            // Automatic sync is stopped before the system is uninitialized.
            system.StopAutoSync();
            system.Uninitialize();
            return 0;
        }
    }
}
