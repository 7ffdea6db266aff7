/*
 * Serves as the single access point through which the UI and the synchronizer reach Dropbox, the
 * calendar service, mail services and stored settings. Most operations build a command object,
 * fill its fields and hand it to the shared CController together with the current progress
 * receiver, then run it with handleAction; results go back to the IObserver passed in. The
 * progress receiver, the calendar service and the group selection lists are shared state, so
 * whichever caller set them last affects every later command. The calendar service is created by
 * the CalendarType setter, which GetAllAppointments drives from the default calendar info, so
 * Synchronize and SynchronizeNetwork use whatever service the last fetch selected.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using LibNotifier;
using CloudSystem;
using CalendarSystem;
using LibAppSettings;
using MailSystem;
using Microsoft.Win32;

namespace WelletraController
{
    public class WelletraSystem
    {
        /// <summary>
        /// While this is null, AutoSynchronizer's SendErrorReport sends nothing.
        /// </summary>
        public MailSettings MailSettings { get; set; }
        Dropbox dropBox;
        CalendarService calendar;
        LibNotifier.CalendarType calendarType;
        /// <summary>
        /// Set by SetNotifyProgress and passed to every command except the error mail;
        /// AutoSynchronizer sets it to itself when a sync starts.
        /// </summary>
        IProgress notifyProgress;
        WelletraUtility utility;
        AutoSynchronizer synchronizer;
        /// <summary>
        /// One controller for all commands: each operation replaces its current command and
        /// progress receiver before calling handleAction.
        /// </summary>
        CController controller;
        /// <summary>
        /// Kept apart from the main-screen observer, so UpdateSystemTray reaches only the tray.
        /// </summary>
        IObserver systemTrayObserver;
        SystemStatus systemStatus;

        /// <summary>
        /// Settings are loaded before the Dropbox object and the synchronizer are built.
        /// AppointmentScheduleLimitInDays is already 30 here, because static initializers run
        /// before the first instance is created.
        /// </summary>
        private WelletraSystem()
        {
            SignOutNow = false;
            LoggedIn = false;

            controller = new CController();
            systemStatus = SystemStatus.Instance();
            utility = new WelletraUtility();

            LoadSettings();

            dropBox = new Dropbox();
            ScheduleLimit = AppointmentScheduleLimitInDays;
            synchronizer = new AutoSynchronizer();
            // Logs go under the machine-wide application data folder, in a Welletra subfolder, so
            // every Windows user on the machine shares one log location.
            ExceptionHandler.Logger.getInstance().initialize(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Welletra");
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static WelletraSystem Instance()
        {
            if (welletra == null)
            {
                welletra = new WelletraSystem();
            }

            return welletra;
        }

        #region public - methods
        /// <summary>
        /// True from the start of an AutoSynchronizer fetch until HandleSyncComplete; both sync
        /// entry points check it.
        /// </summary>
        public bool IsSynchronizing { get; set; }

        /// <summary>
        /// Returns false, with no side effects, while a sync is running; otherwise it restarts the
        /// timer with its five-minute first tick.
        /// </summary>
        public bool StartAutoSync()
        {
            if (!IsSynchronizing)
            {
                synchronizer.InitializeAutoSync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the running flag and stops the timer; always returns true.
        /// </summary>
        public bool StopAutoSync()
        {
            IsSynchronizing = false;
            synchronizer.StopAutoSync();
            return true;
        }

        /// <summary>
        /// Returns false while a sync is running; otherwise StartSync runs at once on the caller's
        /// thread.
        /// </summary>
        public bool StartManualSync()
        {
            if (!IsSynchronizing)
            {
                synchronizer.InitializeManualSync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forwards to the SystemStatus singleton; CloseApplication sets it to Cancel and
        /// Initialize resets it to None.
        /// </summary>
        public LibNotifier.State Check
        {
            get { return systemStatus.Check; }
            set { systemStatus.Check = value; }
        }

        /// <summary>
        /// False when there is no Dropbox object; the &amp;&amp; skips the call then.
        /// </summary>
        public bool InitializeAuthorization()
        {
            return dropBox != null && dropBox.InitializeAuthorization();
        }

        public bool HasAccessToken()
        {
            return dropBox != null && dropBox.HasAccessToken();
        }

        /// <summary>
        /// Same pattern as the command methods below: fill the command's fields, give the
        /// controller the command and the current progress receiver, then run handleAction.
        /// </summary>
        public void CreateDropboxApi(UserSettings userSettings, IObserver observer)
        {
            DropboxApiCreateCommand command = new DropboxApiCreateCommand();
            command.dropBox = dropBox;
            command.observer = observer;
            command.userSettings = userSettings;

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        public void LoginToWelletraServer(string userId, string password, IObserver observer)
        {
            WelletraLoginCommand command = new WelletraLoginCommand();
            command.observer = observer;
            command.userId = userId;
            command.password = password;

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        public void RegisterToWelletraServer(string userId, string password, string email, IObserver observer)
        {
            WelletraRegisterCommand command = new WelletraRegisterCommand();
            command.observer = observer;
            command.userId = userId;
            command.password = password;
            command.email = email;

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// Read straight from the Dropbox object, without issuing a command.
        /// </summary>
        public List<SharedItemInfo> GetDropboxSharedFolderList()
        {
            return dropBox.SharedFolderInfoList;
        }

        public void SearchAvailablilityDatabase(string folderPath, IObserver observer)
        {
            SearchAvailabilityDatabaseCommand command = new SearchAvailabilityDatabaseCommand();
            command.dropBox = dropBox;
            command.observer = observer;
            command.folderPath = folderPath;

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// Uses the calendar service as it stands; it stays null until CalendarType has been set to
        /// one of the three handled types.
        /// </summary>
        public void Synchronize(int sharedFolderIndex, IObserver observer)
        {
            SynchronizeCommand command = new SynchronizeCommand();
            command.dropBox = dropBox;
            command.calendar = calendar;
            command.observer = observer;
            command.sharedFolderIndex = sharedFolderIndex;
            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// AutoSynchronizer calls this after SetAppointmentList and SetWorkingHour have configured
        /// the current calendar service.
        /// </summary>
        public void SynchronizeNetwork(IObserver observer)
        {
            SynchronizeNetworkCommand command = new SynchronizeNetworkCommand();
            command.dropBox = dropBox;
            command.calendar = calendar;
            command.observer = observer;
            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// The dates are passed on as given, in UTC; index selects the shared folder.
        /// </summary>
        public void FindSchedules(DateTime availStartDateInUtc, DateTime availEndDateInUtc, int duration, int index, IObserver observer)
        {
            FindSchedulesCommand command = new FindSchedulesCommand();
            command.dropBox = dropBox;
            command.observer = observer;
            command.duration = duration;
            command.sharedFolderIndex = index;
            command.availableStartDateInUtc = availStartDateInUtc;
            command.availableEndDateInUtc = availEndDateInUtc;

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// Tags the data with the user's Dropbox email address from user settings; it runs directly
        /// on Dropbox, not through the controller.
        /// </summary>
        public void UpdateSharedFolderWithAvailabilityInfo(byte[] data, int sharedIndex)
        {
            string emailAddress = WelletraSystem.Instance().GetUserSettings().DropboxEmailAddress;
            dropBox.UpdateSharedFolderWithAvailabilityInfo(data, sharedIndex, emailAddress);
        }

        public List<int> GetNetworkSharedFolderIndices(List<string> groupNameList)
        {
            return dropBox.GetNetworkSharedFolderIndices(groupNameList);
        }

        #endregion

        /// <summary>
        /// Both start false in the constructor; StartSync skips the fetch unless LoggedIn is true.
        /// </summary>
        public bool SignOutNow { get; set; }
        public bool LoggedIn { get; set; }

        #region dropbox

        public void SetAccessToken(string secret, string token)
        {
            if (dropBox != null)
            {
                dropBox.SetAccessToken(secret, token);
            }
        }

        #endregion

        #region calendar

        /// <summary>
        /// The service is replaced only when the type changes, so setting the same type keeps the
        /// existing service with its BlockList, AppointmentList and WorkHour. A value other than
        /// the three handled types changes the type but keeps the old service.
        /// </summary>
        public LibNotifier.CalendarType CalendarType
        {
            get { return calendarType; }
            set
            {
                if (calendarType != value)
                {
                    calendarType = value;
                    if (calendarType == LibNotifier.CalendarType.Google)
                    {
                        calendar = new GoogleCalendar();
                    }
                    else if (calendarType == LibNotifier.CalendarType.Outlook)
                    {
                        calendar = new OutlookCalendar();
                    }
                    else if (calendarType == LibNotifier.CalendarType.ExchangeServer)
                    {
                        calendar = new ExchangeServer();
                    }
                }
            }
        }

        /// <summary>
        /// In days; starts at 30 and is passed to each appointment fetch.
        /// </summary>
        public int ScheduleLimit { get; set; }

        /// <summary>
        /// This helper and the next create a new Outlook object per call instead of using the
        /// shared calendar service.
        /// </summary>
        public List<string> GetAllOutlookCalendars()
        {
            OutlookCalendar outlook = new OutlookCalendar();
            return outlook.GetAllOutlookCalendars();
        }

        public List<string> GetAllAccountsFromOutlook()
        {
            OutlookMailService outlook = new OutlookMailService();
            return outlook.GetAccountList();
        }

        /// <summary>
        /// The service type comes from the default calendar info, not from calendarInfo; with no
        /// default, Outlook is chosen. Example: a default whose CalendarType casts to Google
        /// creates a GoogleCalendar unless Google is already the current type. calendarInfo, which
        /// may be null, goes to the command unchanged.
        /// </summary>
        public void GetAllAppointments(IObserver observer, CalendarInfo calendarInfo = null)
        {
            CalendarInfo info = GetDefaultCalendarInfo();

            if (info != null)
            {
                CalendarType = (LibNotifier.CalendarType)info.CalendarType;
            }
            else
            {
                CalendarType = LibNotifier.CalendarType.Outlook;
            }

            GetAllAppointmentsCommand command = new GetAllAppointmentsCommand();
            command.calendar = calendar;
            command.observer = observer;
            command.calendarInfo = calendarInfo;
            command.scheduleLimit = ScheduleLimit;
            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// This setter and the next two do nothing while no calendar service exists yet.
        /// </summary>
        public void SetBlockList(List<TimeSlot> aList)
        {
            if (calendar != null)
            {
                calendar.BlockList = aList;
            }
        }

        public void SetAppointmentList(List<TimeSlot> aList)
        {
            if (calendar != null)
            {
                calendar.AppointmentList = aList;
            }
        }

        public void SetWorkingHour(WorkingHour hour)
        {
            if (calendar != null)
            {
                calendar.WorkHour = hour;
            }
        }

        #endregion

        #region email

        /// <summary>
        /// calendarInfo is dereferenced, so it must not be null. Its CalendarType picks the mail
        /// service, and any other value leaves mailService as the command was built. isIndividual
        /// defaults to true.
        /// </summary>
        public void SendInvitation(Mail mail, CalendarInfo calendarInfo, IObserver observer, bool isIndividual = true)
        {
            SendInvitationCommand command = new SendInvitationCommand();
            command.observer = observer;
            command.mail = mail;
            command.calendarInfo = calendarInfo;
            command.isIndividual = isIndividual;

            if (calendarInfo.CalendarType == (int)LibNotifier.CalendarType.Outlook)
            {
                command.mailService = new OutlookMailService();
            }
            else if (calendarInfo.CalendarType == (int)LibNotifier.CalendarType.Google)
            {
                command.mailService = new GoogleMailService();
            }
            else if (calendarInfo.CalendarType == (int)LibNotifier.CalendarType.ExchangeServer)
            {
                command.mailService = new ExchangeServerMailService();
            }

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// Picks the mail service from info.CalendarType in the same way as SendInvitation.
        /// </summary>
        public void SendMeetingRequest(AppointmentRequestItem item, CalendarInfo info, IObserver observer)
        {
            SendMeetingRequestCommand command = new SendMeetingRequestCommand();
            command.observer = observer;
            command.item = item;
            command.calendarInfo = info;

            if (info.CalendarType == (int)LibNotifier.CalendarType.Outlook)
            {
                command.mailService = new OutlookMailService();
            }
            else if (info.CalendarType == (int)LibNotifier.CalendarType.Google)
            {
                command.mailService = new GoogleMailService();
            }
            else if (info.CalendarType == (int)LibNotifier.CalendarType.ExchangeServer)
            {
                command.mailService = new ExchangeServerMailService();
            }

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// Uses DefaultMailService whatever the calendar type.
        /// </summary>
        public void SendMail(List<Mail> mailList, IObserver observer)
        {
            SendMailCommand command = new SendMailCommand();
            command.observer = observer;
            command.mailList = mailList;
            command.mailService = new DefaultMailService();

            controller.SetCommand(command);
            controller.SetNotifyProgress(notifyProgress);
            controller.handleAction();
        }

        /// <summary>
        /// Sets no observer and no progress receiver on the way through the controller.
        /// </summary>
        public void SendErrorMail(String errorMessage)
        {
            SendErrorMailCommand command = new SendErrorMailCommand();
            command.mailService = new DefaultMailService();
            command.errorMessage = errorMessage;

            controller.SetCommand(command);
            controller.handleAction();
        }

        #endregion

        #region common

        /// <summary>
        /// Affects only commands issued after this call.
        /// </summary>
        public void SetNotifyProgress(IProgress aProgress)
        {
            notifyProgress = aProgress;
        }

        /// <summary>
        /// The observer is attached to the synchronizer's notifications and also kept for
        /// UpdateSystemTray.
        /// </summary>
        public void SetSystemTrayNotificationObserver(IObserver aObserver)
        {
            if (synchronizer != null)
            {
                synchronizer.Attach(aObserver);
                systemTrayObserver = aObserver;
            }
        }

        /// <summary>
        /// Attached for synchronizer notifications only; UpdateSystemTray does not reach it.
        /// </summary>
        public void SetMainScreenNotificationObserver(IObserver aObserver)
        {
            if (synchronizer != null)
            {
                synchronizer.Attach(aObserver);
            }
        }

        /// <summary>
        /// The id is boxed and passed to Update as its object argument; nothing happens when no
        /// tray observer is set.
        /// </summary>
        public void UpdateSystemTray(int id)
        {
            if (systemTrayObserver != null)
            {
                systemTrayObserver.Update(id);
            }
        }

        #endregion


        #region user info

        public string UserId
        {
            get { return utility.UserId; }
            set { utility.UserId = value; }
        }

        #endregion
        /// <summary>
        /// The value is in minutes and is saved at once; it takes effect at the next StartSync,
        /// which re-reads the settings, e.g. 10 → 600,000 ms.
        /// </summary>
        public void SetAutoSyncInterval(int interval)
        {
            AppSettings appSettings = GetAppSettings();
            if (appSettings != null)
            {
                appSettings.AutoSyncInterval = interval;
                SaveSettings();
            }
        }

        /// <summary>
        /// true disables auto sync: HandleSyncComplete then no longer restarts the timer once the
        /// current cycle ends.
        /// </summary>
        public void SetAutoSyncStatus(bool status)
        {
            AppSettings appSettings = GetAppSettings();
            if (appSettings != null)
            {
                appSettings.IsAutoSyncDisable = status;
                SaveSettings();
            }
        }

        public void SetRememberMe(bool status)
        {
            UserSettings userSettings = GetUserSettings();
            if (userSettings != null)
            {
                userSettings.RememberMe = status;
                SaveSettings();
            }
        }

        /// <summary>
        /// AutoSynchronizer writes SelectedGroupList from the selected folder names and resets
        /// RemovedGroupList to null on each run.
        /// </summary>
        public List<int> SelectedGroupList { get; set; }
        public List<int> RemovedGroupList { get; set; }

        #region Settings
        public void LoadSettings() { utility.Load(); }

        public void SaveSettings() { utility.Save(); }

        /// <summary>
        /// Only resets the status to None.
        /// </summary>
        public void Initialize()
        {
            Check = LibNotifier.State.None;
        }

        /// <summary>
        /// Detaches observers from Dropbox and the calendar service, saves settings, then shuts the
        /// logger down.
        /// </summary>
        public void Uninitialize()
        {
            if (dropBox != null)
            {
                dropBox.DetachAll();
            }
            if (calendar != null)
            {
                calendar.DetachAll();
            }

            SaveSettings();
            ExceptionHandler.Logger.getInstance().uninitialize();
        }

        public UserSettings GetUserSettings()
        {
            return utility.GetUserSettings();
        }

        public AppSettings GetAppSettings()
        {
            return utility.GetAppSettings();
        }

        public void UpdateUserSettings(UserSettings userSettings)
        {
            utility.UpdateUserSettings(userSettings);
        }

        public void UpdateMemberInformation(SharedItemInfo itemInfo)
        {
            utility.UpdateUserSettings(itemInfo);
        }

        public void AddCalendarInfo(CalendarInfo info)
        {
            utility.AddCalendarInfo(info);
        }

        public bool RemoveCalendarInfo(string emailAddress)
        {
            return utility.RemoveCalendarInfo(emailAddress);
        }

        public CalendarInfo GetDefaultCalendarInfo()
        {
            return utility.GetDefaultCalendarSourceInfo();
        }

        public CalendarInfo GetLastActiveCalendarSourceByType(int type)
        {
            return utility.GetLastActiveCalendarSourceByType(type);
        }

        public void SetDefaultCalendarInfo(CalendarInfo info)
        {
            utility.SetDefaultCalendarInfo(info);
        }

        public List<CalendarInfo> GetCalendarListByType(int type)
        {
            return utility.GetCalendarListByType(type);
        }

        public void UninitializeSettings() { utility.Uninitialize(); }
        #endregion

        /// <summary>
        /// The status is set to Cancel before shutdown, and one second after Uninitialize the
        /// current process is killed. Any exception is swallowed; if it happens before Kill, the
        /// process keeps running.
        /// </summary>
        public void CloseApplication()
        {
            try
            {
                Check = LibNotifier.State.Cancel;
                Uninitialize();

                Thread.Sleep(1000);
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception) { }
        }

        #region static variable

        /// <summary>
        /// Read once by the constructor into ScheduleLimit.
        /// </summary>
        static int AppointmentScheduleLimitInDays = 30;
        /// <summary>
        /// Backing field for Instance; null until the first call.
        /// </summary>
        static WelletraSystem welletra = null;
        #endregion
    }
}
