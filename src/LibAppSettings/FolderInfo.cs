using System;
using System.Collections.Generic;
namespace LibAppSettings
{
    [Serializable]
    public class FolderInfo
    {
        public bool IsSelected { get; set; }

        public string FolderName { get; set; } //shared folder path without the leading slash

        /// <summary>
        /// Starts null, not empty; this type never creates the list.
        /// </summary>
        public List<FolderMember> Members { get; set; }
    }
}
