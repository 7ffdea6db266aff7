/*
 * Loads, edits and saves an XML settings file in a folder under the common application data
 * directory. The file holds per-user settings, calendar sources and shared-folder members. Load
 * fills the private appSettings field from disk and sets UserId to the last logged-in user.
 * Lookups then pick the UserSettings entry whose id matches UserId, ignoring case. The update and
 * add methods create missing containers as needed but change only the in-memory objects, so Save
 * must be called to write them to disk. Most methods swallow every exception, so failures show up
 * as null, empty or unchanged results.
 */
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using LibNotifier;
using System.Linq;

namespace LibAppSettings
{
    public class WelletraUtility
    {
        public string UserId { get; set; }
        private static string SerializedFileName = "welletraSettings";
        private static string AppFolderName = "Welletra";
        /// <summary>
        /// Built once per process from the common application data folder plus AppFolderName,
        /// joined with a backslash. The settings file itself has no extension.
        /// </summary>
        private static string AppFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + AppFolderName;
        /// <summary>
        /// Null until Load succeeds or an update method creates it, and set back to null by
        /// Uninitialize.
        /// </summary>
        private AppSettings appSettings;

        public void Load()
        {
            // Cleared first so that a missing or unreadable file leaves no settings loaded, rather
            // than the previous ones.
            appSettings = null;
            try
            {
                string filePath = AppFolderPath + @"\" + SerializedFileName;
                // FileMode.Open throws when the file does not exist. The empty catch below turns
                // that, or bad XML, into the unloaded state.
                using (Stream openFileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(AppSettings));
                    appSettings = (AppSettings)deserializer.Deserialize(openFileStream);
                }

                // Zero or negative intervals fall back to 30. This includes the 0 left when the
                // XML has no AutoSyncInterval element.
                if (appSettings.AutoSyncInterval <= 0)
                {
                    appSettings.AutoSyncInterval = 30; //default to 30
                }
                // Restores the user last written by UpdateUserSettings(UserSettings), so later
                // lookups target that user's entry.
                this.UserId = appSettings.LastLoggedUserId;
            }
            catch
            {

            }
        }

        public void Save()
        {
            try
            {
                // Nothing is written when no settings exist, so any earlier file on disk is left
                // as it is.
                if(appSettings != null)
                {
                    //create folder if not existing
                    if (!Directory.Exists(AppFolderPath))
                    {
                        // CreateDirectory also makes any missing parents. Without it, the
                        // FileStream below would fail whenever the folder is absent.
                        Directory.CreateDirectory(AppFolderPath);
                    }

                    string filePath = AppFolderPath + @"\" + SerializedFileName;
                    // FileMode.Create truncates an existing file, so the whole settings tree is
                    // rewritten on each save.
                    using (Stream saveFileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(AppSettings));
                        serializer.Serialize(saveFileStream, appSettings);
                    }
                }
                
            }
            catch
            {

            }
        }

        public void Uninitialize()
        {
            try
            {
                if (appSettings != null)
                {
                    if(appSettings.UserSettings != null)
                    {
                        // Clears the list in place before dropping it, so a caller still holding
                        // the list from GetAppSettings sees it empty.
                        appSettings.UserSettings.Clear();
                        appSettings.UserSettings = null;
                    }

                    // Afterwards, the getters return null or empty results until Load or an update
                    // method rebuilds the settings. Nothing is deleted from disk.
                    appSettings = null;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Linear scan that returns the first entry whose user id equals UserId, or null when the
        /// settings, the list or a match is missing. Unlike most methods here, it has no try block,
        /// so any exception reaches the caller.
        /// </summary>
        public UserSettings GetUserSettings()
        {
            if (appSettings != null)
            {
                if (appSettings.UserSettings != null)
                {
                    if (appSettings.UserSettings.Count > 0)
                    {
                        List<UserSettings> userSettingsList = appSettings.UserSettings;
                        foreach (UserSettings userSettings in userSettingsList)
                        {
                            // With ignoreCase true, "USER1" and "user1" count as the same user. A
                            // null UserId matches only an entry whose id is also null.
                            if (string.Compare(userSettings.WelletraUserID, this.UserId, true) == 0)
                            {
                                return userSettings;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public AppSettings GetAppSettings()
        {
            // Returns the live object, not a copy, so edits made by callers are written by the
            // next Save.
            return appSettings;
        }

        /// <summary>
        /// Insert-or-replace keyed by user id. It also records that id as the last logged user, but
        /// it leaves this.UserId unchanged, so GetUserSettings still looks up UserId.
        /// </summary>
        public void UpdateUserSettings(UserSettings userSettings)
        {
            try
            {
                if (userSettings != null)
                {
                    if (appSettings == null)
                    {
                        appSettings = new AppSettings();
                        appSettings.UserSettings = new List<UserSettings>();
                    }
                    List<UserSettings> userSettingsList = appSettings.UserSettings;
                    UserSettings curUserSettings = null;
                    string userid = userSettings.WelletraUserID;
                    // Set before the search, so the given id becomes the last logged user whether
                    // it replaces an entry or adds one.
                    appSettings.LastLoggedUserId = userid;
                    foreach (UserSettings settings in userSettingsList)
                    {
                        if (string.Compare(settings.WelletraUserID, userid, true) == 0)
                        {
                            curUserSettings = settings;
                            break;
                        }
                    }

                    if (curUserSettings != null)
                    {
                        // Removing and then adding moves the entry to the end of the list and
                        // stores the caller's object in place of the old one. Any reference to the
                        // old entry is no longer saved.
                        userSettingsList.Remove(curUserSettings);
                    }

                    userSettingsList.Add(userSettings);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Merges the members of one shared item into the current user's folder profile. It creates
        /// the user entry, folder list, folder and member list when they are missing.
        /// </summary>
        public void UpdateUserSettings(SharedItemInfo itemInfo)
        {
            try
            {
                UserSettings userSettings = GetUserSettings();
                if (userSettings == null)
                {
                    userSettings = new UserSettings();
                    userSettings.WelletraUserID = this.UserId;
                    // Registers the new entry and makes UserId the last logged user. The local
                    // reference is the same object, so the folder edits below land in the stored
                    // settings.
                    UpdateUserSettings(userSettings);
                }
                if (userSettings.FolderInfos == null)
                {
                    userSettings.FolderInfos = new List<FolderInfo>();
                }

                //get folder profile
                List<FolderInfo> folderList = userSettings.FolderInfos;
                FolderInfo curFolder = null;
                string folderPath;
                foreach (FolderInfo folder in folderList)
                {
                    // Stored names lack the leading slash, so one is added back before comparing
                    // with FullPath. For example, stored "Team" matches FullPath "/team".
                    folderPath = "/" + folder.FolderName;
                    if (string.Compare(folderPath, itemInfo.FullPath, true) == 0)
                    {
                        curFolder = folder;
                        break;
                    }
                }

                if (curFolder == null) //folder profile is not existing
                {
                    //add a new 
                    curFolder = new FolderInfo();
                    // Drops the first character, the slash that the match above adds back. For
                    // FullPath "/Team/Docs" this stores "Team/Docs".
                    curFolder.FolderName = itemInfo.FullPath.Substring(1);
                    curFolder.Members = new List<FolderMember>();
                    // Added to the stored list before members are filled, so the member loop below
                    // edits an object that is already in the settings.
                    folderList.Add(curFolder);
                }

                if (curFolder.Members == null)
                {
                    curFolder.Members = new List<FolderMember>();
                }

                // Members are only added or refreshed. Folder members that do not appear in
                // itemInfo are kept.
                List<MemberInfo> memberList = itemInfo.MemberInfo;
                if (memberList != null && memberList.Count > 0)
                {
                    foreach (MemberInfo memberItem in memberList)
                    {
                        // This is curFolder.Members, which the step above made non-null, so the
                        // Add below always has a list.
                        List<FolderMember> orgMemberList = curFolder.Members;
                        FolderMember curOrgMember = null;
                        if (orgMemberList != null && orgMemberList.Count > 0)
                        {
                            foreach (FolderMember onMember in orgMemberList)
                            {
                                // Matches on email, ignoring case. A matched member keeps its
                                // object but receives the incoming email and name, so the stored
                                // casing and display name follow the latest item.
                                if (string.Compare(onMember.EmailAddress, memberItem.EmailAddress, true) == 0)
                                {
                                    curOrgMember = onMember;
                                    break;
                                }
                            }
                        }

                        if (curOrgMember == null)
                        {
                            curOrgMember = new FolderMember();
                            // Added while still empty. The two assignments below fill it, whether
                            // it is new or matched.
                            orgMemberList.Add(curOrgMember);
                        }

                        curOrgMember.EmailAddress = memberItem.EmailAddress;
                        curOrgMember.DisplayName = memberItem.Name;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Insert-or-replace of a calendar source for the current user, keyed by email ignoring
        /// case. The new object replaces the old one at the end of the list, so flags on the old
        /// entry are not carried over.
        /// </summary>
        public void AddCalendarInfo(CalendarInfo info)
        {
            try
            {
                if (appSettings == null)
                {
                    appSettings = new AppSettings();
                    appSettings.UserSettings = new List<UserSettings>();
                }

                if (GetUserSettings() == null)
                {
                    // Creates an entry for UserId when none exists, which also makes UserId the
                    // last logged user.
                    UpdateUserSettings(new UserSettings() { WelletraUserID = this.UserId });
                }

                if (appSettings.UserSettings.Count > 0)
                {
                    // Looked up again because the entry may have just been created above.
                    UserSettings userSettings = GetUserSettings();
                    if (userSettings.CalendarInfoList == null)
                    {
                        userSettings.CalendarInfoList = new List<CalendarInfo>();
                    }

                    List<CalendarInfo> calendarInfoList = userSettings.CalendarInfoList;
                    foreach (CalendarInfo item in calendarInfoList)
                    {
                        if (string.Compare(item.EmailAddress, info.EmailAddress, true) == 0)
                        {
                            // Breaking right after Remove matters: continuing a foreach over a
                            // List that has been changed would throw.
                            calendarInfoList.Remove(item);
                            break;
                        }
                    }

                    //add a new one
                    userSettings.CalendarInfoList.Add(info);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the current user's first calendar with the default flag set, or null when there
        /// is none.
        /// </summary>
        public CalendarInfo GetDefaultCalendarSourceInfo()
        {
            try
            {
                if (appSettings == null || appSettings.UserSettings == null)
                {
                    return null;
                }

                if (appSettings.UserSettings.Count > 0)
                {
                    UserSettings userSettings = GetUserSettings();
                    List<CalendarInfo> calendarInfoList = userSettings.CalendarInfoList;
                    if (calendarInfoList != null)
                    {
                        foreach (CalendarInfo item in calendarInfoList)
                        {
                            if (item.IsDefaultCalendarSource)
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Unlike the other getters, this never returns null. With no match it returns a fresh
        /// CalendarInfo with default values (CalendarType 0, both flags false), so callers must
        /// check its fields rather than test for null.
        /// </summary>
        public CalendarInfo GetLastActiveCalendarSourceByType(int type)
        {
            CalendarInfo info = new CalendarInfo();
            try
            {
                if (appSettings == null || appSettings.UserSettings == null)
                {
                    return info;
                }

                if (appSettings.UserSettings.Count > 0)
                {
                    UserSettings userSettings = GetUserSettings();
                    List<CalendarInfo> calendarInfoList = userSettings.CalendarInfoList;
                    if (calendarInfoList != null)
                    {
                        foreach (CalendarInfo item in calendarInfoList)
                        {
                            // Needs both the type and the last-active flag. SetDefaultCalendarInfo
                            // clears that flag on the other entries of the chosen type.
                            if (item.CalendarType == type && item.IsLastActiveCalendarSource)
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return info;
        }

        /// <summary>
        /// Marks the entry with info's email as both default and last active. It clears the default
        /// flag on every other entry, but clears last active only on other entries that share
        /// info's calendar type.
        /// </summary>
        public void SetDefaultCalendarInfo(CalendarInfo info)
        {
            try
            {
                if (appSettings == null || appSettings.UserSettings == null)
                {
                    return;
                }

                if (appSettings.UserSettings.Count > 0)
                {
                    UserSettings userSettings = GetUserSettings();
                    List<CalendarInfo> calendarInfoList = userSettings.CalendarInfoList;
                    if (calendarInfoList != null)
                    {
                        foreach (CalendarInfo item in calendarInfoList)
                        {
                            if (string.Compare(item.EmailAddress, info.EmailAddress, true) == 0)
                            {
                                item.IsDefaultCalendarSource = true;
                                item.IsLastActiveCalendarSource = true;
                            }
                            else
                            {
                                item.IsDefaultCalendarSource = false;
                                // Example: with A (type 1, last active), B (type 2, last active)
                                // and C (type 1), choosing C leaves B last active for type 2 and
                                // moves type 1's flag from A to C.
                                if (item.IsLastActiveCalendarSource && item.CalendarType == info.CalendarType)
                                {
                                    item.IsLastActiveCalendarSource = false;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// The returned list is new, but its items are the stored objects, so editing one changes
        /// the settings. The result is empty rather than null on any miss.
        /// </summary>
        public List<CalendarInfo> GetCalendarListByType(int type)
        {
            List<CalendarInfo> infoList = new List<CalendarInfo>();
            try
            {
                if (appSettings == null || appSettings.UserSettings == null)
                {
                    return infoList;
                }

                if (appSettings.UserSettings.Count > 0)
                {
                    UserSettings userSettings = GetUserSettings();
                    List<CalendarInfo> calendarInfoList = userSettings.CalendarInfoList;
                    if (calendarInfoList != null)
                    {
                        foreach (CalendarInfo item in calendarInfoList)
                        {
                            if (item.CalendarType == type)
                            {
                                infoList.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return infoList;
        }

        /// <summary>
        /// Returns true only when an entry whose email matches, ignoring case, was removed. Only
        /// the first match is removed, and returning right after Remove stops the enumeration of
        /// the changed list.
        /// </summary>
        public bool RemoveCalendarInfo(string emailAddress)
        {
            try
            {
                if (appSettings == null || appSettings.UserSettings == null)
                {
                    return false;
                }

                if (appSettings.UserSettings.Count > 0)
                {
                    UserSettings userSettings = GetUserSettings();
                    List<CalendarInfo> calendarInfoList = userSettings.CalendarInfoList;
                    if (calendarInfoList != null)
                    {
                        foreach (CalendarInfo item in calendarInfoList)
                        {
                            if (string.Compare(emailAddress, item.EmailAddress, true) == 0)
                            {
                                calendarInfoList.Remove(item);
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return false;

        }
    }
}
