/*
 * One shared-folder member, matched by email address ignoring case.
 */
using System;
namespace LibAppSettings
{
    [Serializable]
    public class FolderMember
    {
        public string EmailAddress { get; set; }

        public string DisplayName { get; set; }
    }
}
