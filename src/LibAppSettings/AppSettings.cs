/*
 * Root object that XmlSerializer reads from and writes to the settings file.
 */
using System;
using System.Collections.Generic;
namespace LibAppSettings
{
    [Serializable]
    public class AppSettings
    {
        /// <summary>
        /// Load replaces a zero or negative value with 30.
        /// </summary>
        public int AutoSyncInterval { get; set; }

        public bool IsAutoSyncDisable { get; set; }

        public string LastLoggedUserId { get; set; }

        public List<UserSettings> UserSettings { get; set; }
    }
}
