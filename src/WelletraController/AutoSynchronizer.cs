/*
 * Runs a timed synchronization cycle that takes the user's calendar appointments and pushes them
 * to the network. A System.Timers.Timer fires StartSync. StartSync checks settings, login,
 * selected folders and a default calendar, then asks WelletraSystem for all appointments, with
 * this object as observer and progress receiver. Update stores each response and notifyComplete
 * acts on it: appointments become time slots and start the network sync, whose response ends the
 * cycle. Each end path goes through HandleSyncComplete, which clears IsSynchronizing and restarts
 * the timer unless auto sync is disabled. The interval starts at five minutes and is replaced by
 * the settings value on each StartSync.
 */
using LibAppSettings;
using LibNotifier;
using MailSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace WelletraController
{
    /// <summary>
    /// Subject supplies Notify, which sends status strings and the appointment list to attached
    /// observers. IObserver and IProgress are the two callbacks through which each issued command
    /// reports back.
    /// </summary>
    public class AutoSynchronizer : Subject, IObserver, IProgress
    {
        /// <summary>
        /// 60,000 ms; settings intervals are in minutes and are multiplied by this.
        /// </summary>
        static double MinuteInMilliSecond = 60000;
        /// <summary>
        /// 5 × 60,000 = 300,000 ms, used for the first tick after InitializeAutoSync or
        /// StopAutoSync.
        /// </summary>
        static double InitialAutoSyncInterval = MinuteInMilliSecond * 5;

        /// <summary>
        /// Replaced by a new instance on every StartTimer; StopTimer acts on whichever instance was
        /// created last.
        /// </summary>
        System.Timers.Timer timerAutoSync;
        /// <summary>
        /// Latest response handed over by Update; notifyComplete consumes it and clears it.
        /// </summary>
        ICommandResponse systemReturn;
        AppSettings appSettings;
        UserSettings userSettings;
        /// <summary>
        /// Milliseconds; StartTimer reads it, so it must be set before the timer is started.
        /// </summary>
        double autoSyncInterval = 0;

        #region public - method

        /// <summary>
        /// Restarts the cycle: any running timer is stopped, the interval goes back to five minutes
        /// and a new timer starts, so the first sync comes five minutes later.
        /// </summary>
        public void InitializeAutoSync()
        {
            try
            {
                StopTimer();
            }
            catch { }

            autoSyncInterval = InitialAutoSyncInterval;
            StartTimer();
        }

        /// <summary>
        /// Only the timer is stopped. The interval is reset, so a later InitializeAutoSync starts
        /// again with the five-minute first tick.
        /// </summary>
        public void StopAutoSync()
        {
            autoSyncInterval = InitialAutoSyncInterval;
            StopTimer();
        }

        /// <summary>
        /// Runs a sync at once on the calling thread instead of waiting for the timer;
        /// HandleSyncComplete restarts the timer when the cycle ends.
        /// </summary>
        public void InitializeManualSync()
        {
            StopTimer();
            StartSync();
        }
        #endregion

        #region private  - method

        /// <summary>
        /// Every path that does not begin an asynchronous fetch must reach HandleSyncComplete.
        /// Otherwise IsSynchronizing stays true and the timer is never restarted.
        /// </summary>
        void StartSync()
        {
            
            // Re-read on each run, so interval and disable changes saved between runs take effect.
            appSettings = WelletraSystem.Instance().GetAppSettings();
            if (appSettings != null)
            {
                // Settings made on this run hold no interval yet; Load reads that as 30 minutes.
                autoSyncInterval = (appSettings.AutoSyncInterval > 0 ? appSettings.AutoSyncInterval : 30) * MinuteInMilliSecond;

                // The interval is set before the login check, so even a skipped run reschedules
                // with the settings value, e.g. 15 → 900,000 ms, 0 → 1,800,000 ms.
                if (WelletraSystem.Instance().LoggedIn)
                {
                    if (appSettings.UserSettings != null && appSettings.UserSettings.Count > 0)
                    {
                        // Kept in the field because SyncNetwork later reads its business hours and
                        // folder selection.
                        userSettings = WelletraSystem.Instance().GetUserSettings();
                        // if there is no selected group - no need to check calendar
                        List<FolderInfo> selectedFolders = new List<FolderInfo>();
                        if (userSettings.FolderInfos != null)
                        {
                            selectedFolders = userSettings.FolderInfos.Where(f => f.IsSelected == true).ToList();
                        }

                        if (selectedFolders == null) { HandleSyncComplete(); return; }

                        if (selectedFolders.Count == 0) { HandleSyncComplete(); return; }

                        // Without a default calendar the run falls through to HandleSyncComplete
                        // below.
                        CalendarInfo info = WelletraSystem.Instance().GetDefaultCalendarInfo();
                        if (info != null)
                        {
                            Notify("Welletra synchronizing...");
                            // Set before the asynchronous fetch, so StartAutoSync and
                            // StartManualSync refuse to begin a second cycle.
                            WelletraSystem.Instance().IsSynchronizing = true;
                            // Makes this object the progress receiver for every command
                            // WelletraSystem issues from now on, so notifyComplete gets the
                            // completion of both the fetch and the network sync.
                            WelletraSystem.Instance().SetNotifyProgress(this);
                            GetAppointments();
                            // Returning here leaves completion to notifyComplete; falling through
                            // would restart the timer while the fetch is still running.
                            return;
                        }
                    }
                }
            }

            // Reached when settings are missing, nobody is logged in, no user settings exist or no
            // default calendar is set.
            HandleSyncComplete();
        }


        void HandleSyncComplete()
        {
            WelletraSystem.Instance().IsSynchronizing = false;
            // Null settings count as enabled, so the timer restarts when settings cannot be read.
            bool status = WelletraSystem.Instance().GetAppSettings()?.IsAutoSyncDisable ?? false;

            if (status == false)
            {
                // Uses the interval taken from settings in StartSync.
                StartTimer();
            }
        }

        void GetAppointments()
        {
            // The default calendar is passed as calendarInfo; WelletraSystem also picks the
            // calendar service type from the default calendar.
            CalendarInfo info = WelletraSystem.Instance().GetDefaultCalendarInfo();
            WelletraSystem.Instance().GetAllAppointments(this, info);
        }

        /// <summary>
        /// Second stage, reached only after a successful appointment fetch. It gives the calendar
        /// service the busy slots and working hours, selects the network folders and starts the
        /// network sync. Any exception ends the cycle through HandleSyncComplete, so the timer
        /// still restarts.
        /// </summary>
        void SyncNetwork(List<Appointment> appointments)
        {
            try
            {
                List<TimeSlot> slots = new List<TimeSlot>();

                if (appointments != null)
                {
                    // Only start and end are kept; null appointments give an empty busy list.
                    slots = appointments.Select(m => new TimeSlot() { StartTime = m.StartTime, EndTime = m.EndTime }).ToList();
                }

                WelletraSystem.Instance().SetAppointmentList(slots);

                WorkingHour hour = new WorkingHour();
                // The business hour's StartTime and EndTime go into the minute fields of
                // WorkingHour.
                hour.StartTimeInMinute = userSettings.BusinessHour.StartTime;
                hour.EndTimeInMinute = userSettings.BusinessHour.EndTime;

                // Cleared on every run before the new selection is set.
                WelletraSystem.Instance().RemovedGroupList = null;

                List<string> groupNameList = new List<string>();
                List<FolderInfo> selectedFolders = userSettings.FolderInfos.Where(f => f.IsSelected == true).ToList();
                if (selectedFolders != null && selectedFolders.Count > 0)
                {
                    int count = selectedFolders.Count;

                    for (int i = 0; i < count; i++)
                    {
                        groupNameList.Add(selectedFolders[i].FolderName);
                    }
                }
                // Names of the selected folders, in list order, are turned into shared-folder
                // indices by the Dropbox layer.
                WelletraSystem.Instance().SelectedGroupList = WelletraSystem.Instance().GetNetworkSharedFolderIndices(groupNameList);

                WelletraSystem.Instance().SetWorkingHour(hour);
                // This object observes the command, so its response comes back through Update and
                // notifyComplete.
                WelletraSystem.Instance().SynchronizeNetwork(this);
            }
            catch (Exception)
            {
                HandleSyncComplete();
            }
        }

        #endregion


        #region IObserver
        /// <summary>
        /// Stores only the two response types this class issues; any other object is ignored and
        /// the previous value stays.
        /// </summary>
        public void Update(object aObject)
        {
            if (aObject is GetAllAppointmentsResponse)
            {
                systemReturn = (GetAllAppointmentsResponse)aObject;
            }
            else if (aObject is SynchronizeNetworkResponse)
            {
                systemReturn = (SynchronizeNetworkResponse)aObject;
            }
        }
        #endregion

        #region IProgress
        /// <summary>
        /// Intermediate progress is not used.
        /// </summary>
        public void updateProgress(object aObject) { }

        /// <summary>
        /// Update stores the response first and this method acts on it. The field is cleared
        /// before acting, so a stale response is never processed twice and the response of the
        /// command this starts is not lost. Only LanveVik.ErrorCode.Error triggers
        /// a report; other network error codes still end as a completed sync.
        /// </summary>
        public void notifyComplete(object aObject)
        {
            ICommandResponse response = systemReturn;
            systemReturn = null;
            if (response != null)
            {
                if (response is GetAllAppointmentsResponse)
                {
                    GetAllAppointmentsResponse res = (GetAllAppointmentsResponse)response;

                    if (res.ErrorCode == 0)
                    {
                        SyncNetwork(res.appointments);
                        // Observers get the appointment list after the network sync has already
                        // been started.
                        Notify(res.appointments);
                    }
                    else
                    {
                        SendErrorReport("Auto Sync- Error occurred while getting all appointments for user: " + WelletraSystem.Instance().UserId + "\nActual Message: " + res.ErrorMessage);
                        HandleSyncComplete();
                    }
                }
                else if (response is SynchronizeNetworkResponse)
                {
                    SynchronizeNetworkResponse res = (SynchronizeNetworkResponse)response;

                    if (res.ErrorCode == (int)LanveVik.ErrorCode.Error)
                    {
                        SendErrorReport("Auto Sync- Error occurred while synchronizing network for user: " + WelletraSystem.Instance().UserId + "\nActual Message: " + res.ErrorMessage);
                    }

                    // Sent on error too; the cycle ends in either case.
                    Notify("Welletra Sync completed...");

                    HandleSyncComplete();
                }
            }
        }
        #endregion

        /// <summary>
        /// The error mail is sent only when mail settings exist; otherwise the report is dropped.
        /// </summary>
        private void SendErrorReport(String errorMessage)
        {
            MailSettings mailSettings = WelletraSystem.Instance().MailSettings;

            if (mailSettings == null) { return; }

            WelletraSystem.Instance().SendErrorMail(errorMessage);
        }

        #region timer
        /// <summary>
        /// Each call creates a new timer. The elapsed handler stops it before syncing, so one tick
        /// leads to at most one StartSync.
        /// </summary>
        private void StartTimer()
        {

            try
            {
                timerAutoSync = new System.Timers.Timer();
                timerAutoSync.Elapsed += new ElapsedEventHandler(timerAutoSync_Elapsed);
                timerAutoSync.Interval = autoSyncInterval;
                timerAutoSync.Enabled = true;

                timerAutoSync.Start();
            }
            catch
            {
            }
        }

        private void StopTimer()
        {
            try
            {
                timerAutoSync.Enabled = false;
                timerAutoSync.Stop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The timer is stopped first, so no further tick starts a
        /// cycle while this one runs.
        /// </summary>
        private void timerAutoSync_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopTimer();
            StartSync();
        }

        #endregion
    }
}
