/*
 * Records whether an item at a path is shared, which members it has, and whether an availability
 * database exists.
 */
using System.Collections.Generic;

namespace LibNotifier
{
    public class SharedItemInfo
    {
        public bool IsShared { get; set; }
        public string FullPath { get; set; }

        /// <summary>
        /// This is a public field rather than a property, and it starts as an empty list, so
        /// members can be added directly.
        /// </summary>
        public List<MemberInfo> MemberInfo = new List<LibNotifier.MemberInfo>();
        public bool HasAvailabilityDatabase { get; set; }
    }
}
