// Stand-in for the rest of Outlook's interop types (Microsoft.Office.Interop.Outlook), beside the
// four in src/Microsoft/Office/Interop/Outlook/OutlookInterop.cs, written as
// embedded interop types with only the members OutlookCalendar and OutlookMailService call. They
// only let the program compile: Outlook cannot start here. Interface GUIDs of the form
// 000630xx-0000-0000-C000-000000000046 and the DispIds are Outlook's own; Store, Stores, Account,
// Accounts and PropertyAccessor carry GUIDs made for this file, and members without a DispId are
// ones whose Outlook id is not known here.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Outlook's OlAttachmentType also has olByValue (1), olByReference (4) and olOLE (6). Only
    /// olEmbeddeditem is declared here, with Outlook's value of 5.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlAttachmentType")]
    public enum OlAttachmentType
    {
        olEmbeddeditem = 5
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlImportance")]
    public enum OlImportance
    {
        olImportanceLow,
        olImportanceNormal,
        olImportanceHigh
    }

    /// <summary>
    /// Outlook's OlMeetingStatus also has olNonMeeting (0), olMeetingReceived (3),
    /// olMeetingCanceled (5) and olMeetingReceivedAndCanceled (7). Only olMeeting is declared here.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlMeetingStatus")]
    public enum OlMeetingStatus
    {
        olMeeting = 1
    }

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Application
    {
        NameSpace Session
        {
            [DispId(0xf00b)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(0x10a)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
        [DispId(0x110)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NameSpace GetNamespace([In, MarshalAs(UnmanagedType.BStr)] string Type);
    }

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Application : _Application
    {
    }

    [ComImport, Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface NameSpace : _NameSpace
    {
        // Outlook declares Accounts on _NameSpace.
        Accounts Accounts
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Outlook's Stores also has Count and the Application, Class, Session and Parent properties.
    /// Here there are only the indexer and enumeration.
    /// </summary>
    [ComImport, Guid("B6B4BD80-46CF-47C2-AD1D-12DD39784AAF"), TypeIdentifier]
    public interface Stores : IEnumerable
    {
        Store this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("5445F409-32D2-43E6-8EA8-83AD5BD756CD"), TypeIdentifier]
    public interface Store
    {
        string DisplayName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        string FilePath
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetRootFolder();
    }

    [ComImport, Guid("00063040-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Folders : IEnumerable
    {
    }

    [ComImport, Guid("00063040-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Folders : _Folders
    {
    }

    [ComImport, Guid("00063006-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Folder : MAPIFolder
    {
    }

    [ComImport, Guid("00063041-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Items : IEnumerable
    {
        bool IncludeRecurrences
        {
            [DispId(0xce)]
            get;
            [DispId(0xce)]
            [param: In]
            set;
        }
    }

    [ComImport, Guid("00063041-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Items : _Items
    {
    }

    [ComImport, Guid("00063033-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _AppointmentItem
    {
        Attachments Attachments
        {
            [DispId(0xf815)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        string Body
        {
            [DispId(0x9100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x9100)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        OlImportance Importance
        {
            [DispId(0x17)]
            get;
            [DispId(0x17)]
            [param: In]
            set;
        }
        string Subject
        {
            [DispId(0x37)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x37)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0xf048)]
        void Save();
        int Duration
        {
            [DispId(0x8213)]
            get;
        }
        DateTime End
        {
            [DispId(0x820e)]
            get;
            [DispId(0x820e)]
            [param: In]
            set;
        }
        bool IsRecurring
        {
            [DispId(0x8223)]
            get;
        }
        string Location
        {
            [DispId(0x8208)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x8208)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        OlMeetingStatus MeetingStatus
        {
            [DispId(0x8217)]
            get;
            [DispId(0x8217)]
            [param: In]
            set;
        }
        int ReminderMinutesBeforeStart
        {
            [DispId(0x8501)]
            get;
            [DispId(0x8501)]
            [param: In]
            set;
        }
        bool ReminderSet
        {
            [DispId(0x8503)]
            get;
            [DispId(0x8503)]
            [param: In]
            set;
        }
        string RequiredAttendees
        {
            [DispId(0xe04)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0xe04)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        DateTime Start
        {
            [DispId(0x820d)]
            get;
            [DispId(0x820d)]
            [param: In]
            set;
        }
        [DispId(0xf0a4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RecurrencePattern GetRecurrencePattern();
        [DispId(0xf075)]
        void Send();
        Account SendUsingAccount
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    [ComImport, Guid("00063033-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface AppointmentItem : _AppointmentItem
    {
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _MailItem
    {
        Attachments Attachments
        {
            [DispId(0xf815)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        string Body
        {
            [DispId(0x9100)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x9100)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        string Subject
        {
            [DispId(0x37)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x37)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        Recipients Recipients
        {
            [DispId(0xf814)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(0xf075)]
        void Send();
        string HTMLBody
        {
            [DispId(0xf404)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0xf404)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        Account SendUsingAccount
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface MailItem : _MailItem
    {
    }

    [ComImport, Guid("5680C6F5-C98D-4943-B17F-8C0104783184"), TypeIdentifier]
    public interface Accounts : IEnumerable
    {
    }

    [ComImport, Guid("4A5F45DB-389E-4D69-B0DD-1CEB98644DFB"), TypeIdentifier]
    public interface Account
    {
        string SmtpAddress
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Outlook's Recipients can be enumerated and has Count, Item, Remove and ResolveAll. Here it
    /// has only Add and does not extend IEnumerable.
    /// </summary>
    [ComImport, Guid("0006303B-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Recipients
    {
        [DispId(0x6f)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipient Add([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }

    [ComImport, Guid("00063045-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Recipient
    {
        [DispId(0x71)]
        bool Resolve();
    }

    /// <summary>
    /// Outlook's Attachments can be enumerated and has Count, Item and Remove. Here it has only Add
    /// and does not extend IEnumerable.
    /// </summary>
    [ComImport, Guid("0006303C-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Attachments
    {
        [DispId(0x65)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object Source, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Position, [In, Optional, MarshalAs(UnmanagedType.Struct)] object DisplayName);
    }

    [ComImport, Guid("00063007-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Attachment
    {
        PropertyAccessor PropertyAccessor
        {
            [DispId(0xfafd)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, Guid("51A8E87E-72D1-4AF3-A7F2-7ABD1FC920F8"), TypeIdentifier]
    public interface PropertyAccessor
    {
        void SetProperty([In, MarshalAs(UnmanagedType.BStr)] string SchemaName, [In, MarshalAs(UnmanagedType.Struct)] object Value);
    }
}
