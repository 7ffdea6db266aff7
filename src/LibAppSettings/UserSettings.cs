/*
 * Settings for one user, kept in the AppSettings list and found by user id, ignoring case. It
 * holds calendar accounts, business hours and shared-folder member lists.
 */
using System;
using System.Collections.Generic;
namespace LibAppSettings
{
    [Serializable]
    public class UserSettings
    {
        public string WelletraUserID { get; set; }

        public string WelletraPassword { get; set; }

        public string DropboxEmailAddress { get; set; }

        public string DropboxDisplayName { get; set; } 

        public bool RememberMe { get; set; }

        public string Token { get; set; }

        public string SecretKey { get; set; }

        public List<CalendarInfo> CalendarInfoList { get; set; }

        public BusinessHour BusinessHour { get; set; }

        public List<FolderInfo> FolderInfos { get; set; }
    }
}
