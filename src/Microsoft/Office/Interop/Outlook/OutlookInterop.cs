/*
 * Declares the few Outlook COM types and members this program uses, as local type-equivalent
 * copies marked with TypeIdentifier. Each member's DispId ties it to the matching Outlook member,
 * so the ids must stay as shown.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        /// <summary>
        /// Values are implicit from 0 in this order, so olAppointmentItem is 1; reordering the
        /// members would break the DefaultItemType comparison.
        /// </summary>
        olMailItem,
        olAppointmentItem,
        olContactItem,
        olTaskItem,
        olJournalItem,
        olNoteItem,
        olPostItem,
        olDistributionListItem
    }

    [ComImport, Guid("00063006-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface MAPIFolder
    {
        OlItemType DefaultItemType
        {
            [DispId(0x3106)]
            get;
        }
        Folders Folders
        {
            [DispId(0x2103)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        Items Items
        {
            [DispId(0x3100)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("00063044-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface RecurrencePattern
    {
        [DispId(0x100f)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AppointmentItem GetOccurrence([In] DateTime StartDate);
    }

    [ComImport, Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _NameSpace
    {
        /// <summary>
        /// Optional arguments are passed as VARIANTs, which lets callers pass Type.Missing for the
        /// arguments they skip.
        /// </summary>
        [DispId(0x2105)]
        void Logon([In, Optional, MarshalAs(UnmanagedType.Struct)] object Profile, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ShowDialog, [In, Optional, MarshalAs(UnmanagedType.Struct)] object NewSession);
        string CurrentProfileName
        {
            [DispId(0xfad5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        Stores Stores
        {
            [DispId(0xfad8)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
