using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CloudStorage;
using LibAppSettings;
using LibNotifier;

namespace CloudSystem
{
    /// <summary>
    /// The user's cloud-storage account: connects through the storage client, lists the shared
    /// folders and keeps each folder's availability database. The database is one file in the
    /// shared folder holding every member's entry, serialized with XmlSerializer, slots in UTC.
    /// </summary>
    public class Dropbox : Subject
    {
        private const string AvailabilityDatabaseName = "WelletraAvailability.xml";
        private const int NoTokenError = 1;
        private const int ServiceError = -1;
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<MemberInfo>));

        private StorageClient client;
        private StorageToken requestToken;
        private string secret;
        private string token;

        public List<SharedItemInfo> SharedFolderInfoList { get; set; } = new List<SharedItemInfo>();

        /// <summary>
        /// Takes a request token and opens its authorization address in the browser. A browser
        /// that cannot be started does not fail the call, since the token can still be authorized.
        /// </summary>
        public bool InitializeAuthorization()
        {
            try
            {
                StorageClient authClient = new StorageClient();
                requestToken = authClient.GetRequestToken();
                string url = authClient.GetAuthorizeUrl(requestToken);
                try
                {
                    Process.Start(url);
                }
                catch (Win32Exception)
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool HasAccessToken()
        {
            return !string.IsNullOrEmpty(secret) && !string.IsNullOrEmpty(token);
        }

        public void SetAccessToken(string secret, string token)
        {
            this.secret = secret;
            this.token = token;
        }

        /// <summary>
        /// Connects with the saved token pair or, without one, with the request token authorized
        /// after InitializeAuthorization. Writes the pair and the account into userSettings and
        /// lists the shared folders. Returns 0, NoTokenError or ServiceError.
        /// </summary>
        public int CreateDropboxApi(UserSettings userSettings)
        {
            try
            {
                if (!HasAccessToken())
                {
                    if (requestToken == null)
                    {
                        return NoTokenError;
                    }
                    StorageToken accessToken = new StorageClient().GetAccessToken(requestToken);
                    requestToken = null;
                    SetAccessToken(accessToken.Secret, accessToken.Token);
                }

                client = new StorageClient(new StorageToken { Token = token, Secret = secret });
                StorageAccount account = client.GetAccountInfo();
                userSettings.Token = token;
                userSettings.SecretKey = secret;
                userSettings.DropboxEmailAddress = account.Email;
                userSettings.DropboxDisplayName = account.DisplayName;

                List<SharedItemInfo> sharedFolders = new List<SharedItemInfo>();
                foreach (StorageFolder folder in client.ListFolders("/"))
                {
                    if (folder.IsShared)
                    {
                        SharedItemInfo item = new SharedItemInfo();
                        item.FullPath = folder.Path;
                        item.IsShared = true;
                        item.HasAvailabilityDatabase = client.ReadFile(folder.Path + "/" + AvailabilityDatabaseName) != null;
                        sharedFolders.Add(item);
                    }
                }
                SharedFolderInfoList = sharedFolders;
                return 0;
            }
            catch (Exception)
            {
                return ServiceError;
            }
        }

        public List<int> GetNetworkSharedFolderIndices(List<string> names)
        {
            List<int> indices = new List<int>();
            for (int i = 0; i < SharedFolderInfoList.Count; i++)
            {
                if (names.Any(name => string.Compare("/" + name, SharedFolderInfoList[i].FullPath, true) == 0))
                {
                    indices.Add(i);
                }
            }
            return indices;
        }

        /// <summary>
        /// The folder's availability database, or null when it has none.
        /// </summary>
        public byte[] SearchAvailablilityDatabase(string folderPath, UserSettings userSettings)
        {
            return client.ReadFile(folderPath + "/" + AvailabilityDatabaseName);
        }

        public bool UploadAvailabilityInformation(string folderPath, byte[] data, UserSettings userSettings)
        {
            try
            {
                client.WriteFile(folderPath + "/" + AvailabilityDatabaseName, data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void UpdateSharedFolderWithAvailabilityInfo(byte[] data, int sharedIndex, string email)
        {
            UpdateSharedFolderWithAvailabilityInfo(data, SharedFolderInfoList[sharedIndex], email);
        }

        /// <summary>
        /// Rebuilds the folder's members from the database; the member whose address is email is
        /// the logged-in one.
        /// </summary>
        public void UpdateSharedFolderWithAvailabilityInfo(byte[] data, SharedItemInfo item, string email)
        {
            item.MemberInfo = ReadEntries(data);
            foreach (MemberInfo member in item.MemberInfo)
            {
                member.AvailablityStatus = true;
                member.IsLoggedIn = SameAddress(member.EmailAddress, email);
            }
            item.HasAvailabilityDatabase = data != null;
        }

        /// <summary>
        /// As UpdateSharedFolderWithAvailabilityInfo, keeping the IsSelected marks of the members
        /// already in the list.
        /// </summary>
        public void UpdateSharedFolderWithAvailabilityInfoForSelectedUsers(byte[] data, SharedItemInfo item, string email)
        {
            List<MemberInfo> previous = item.MemberInfo;
            UpdateSharedFolderWithAvailabilityInfo(data, item, email);
            foreach (MemberInfo member in item.MemberInfo)
            {
                member.IsSelected = previous.Any(m => m.IsSelected && SameAddress(m.EmailAddress, member.EmailAddress));
            }
        }

        public void SetWorkingHourToLoggedInMember(MemberInfo member, string timeZoneId, int startMinute, int endMinute)
        {
            member.TimeZoneId = timeZoneId;
            member.LocalStartTimeInMinute = startMinute;
            member.LocalEndTimeInMinute = endMinute;
        }

        /// <summary>
        /// The database with the member's entry added or replaced; its slots are stored in UTC.
        /// </summary>
        public byte[] UpdateAvailabilityDatabase(MemberInfo member, byte[] data)
        {
            List<MemberInfo> entries = ReadEntries(data);
            entries.RemoveAll(m => SameAddress(m.EmailAddress, member.EmailAddress));
            entries.Add(new MemberInfo
            {
                Name = member.Name,
                EmailAddress = member.EmailAddress,
                TimeZoneId = member.TimeZoneId,
                LocalStartTimeInMinute = member.LocalStartTimeInMinute,
                LocalEndTimeInMinute = member.LocalEndTimeInMinute,
                BlockSlots = ToUniversal(member.BlockSlots),
                FreeSlots = ToUniversal(member.FreeSlots)
            });
            return WriteEntries(entries);
        }

        /// <summary>
        /// The stored blocked slots of the member whose address is email, in UTC; empty when the
        /// member has no entry.
        /// </summary>
        public List<TimeSlot> GetLoginMemberInfoFromData(byte[] data, string email)
        {
            MemberInfo entry = ReadEntries(data).FirstOrDefault(m => SameAddress(m.EmailAddress, email));
            return entry != null ? entry.BlockSlots : new List<TimeSlot>();
        }

        public byte[] DeleteAvailabilityDatabase(MemberInfo member, byte[] data)
        {
            List<MemberInfo> entries = ReadEntries(data);
            entries.RemoveAll(m => SameAddress(m.EmailAddress, member.EmailAddress));
            return WriteEntries(entries);
        }

        /// <summary>
        /// The times between startUtc and endUtc, in order and in UTC, when every member is inside
        /// one of its free slots for at least duration minutes. With withinWorkingHours, only
        /// inside every member's working hours, read in that member's time zone.
        /// </summary>
        public List<TimeSlot> FindSchedules(List<MemberInfo> members, DateTime startUtc, DateTime endUtc, int duration, bool withinWorkingHours)
        {
            List<TimeSlot> common = new List<TimeSlot> { new TimeSlot { StartTime = startUtc, EndTime = endUtc } };
            foreach (MemberInfo member in members)
            {
                common = Intersect(common, member.FreeSlots);
                if (withinWorkingHours)
                {
                    common = Intersect(common, WorkingHoursInUtc(member, startUtc, endUtc));
                }
            }
            return common.Where(s => (s.EndTime - s.StartTime).TotalMinutes >= duration).ToList();
        }

        private static List<TimeSlot> WorkingHoursInUtc(MemberInfo member, DateTime startUtc, DateTime endUtc)
        {
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(member.TimeZoneId);
            DateTime lastDay = TimeZoneInfo.ConvertTimeFromUtc(endUtc, zone).Date;
            List<TimeSlot> hours = new List<TimeSlot>();
            for (DateTime day = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(startUtc, zone).Date, DateTimeKind.Unspecified); day <= lastDay; day = day.AddDays(1))
            {
                hours.Add(new TimeSlot
                {
                    StartTime = TimeZoneInfo.ConvertTimeToUtc(day.AddMinutes(member.LocalStartTimeInMinute), zone),
                    EndTime = TimeZoneInfo.ConvertTimeToUtc(day.AddMinutes(member.LocalEndTimeInMinute), zone)
                });
            }
            return hours;
        }

        private static List<TimeSlot> Intersect(List<TimeSlot> first, List<TimeSlot> second)
        {
            List<TimeSlot> result = new List<TimeSlot>();
            foreach (TimeSlot a in first)
            {
                foreach (TimeSlot b in second)
                {
                    DateTime start = a.StartTime > b.StartTime ? a.StartTime : b.StartTime;
                    DateTime end = a.EndTime < b.EndTime ? a.EndTime : b.EndTime;
                    if (start < end)
                    {
                        result.Add(new TimeSlot { StartTime = start, EndTime = end });
                    }
                }
            }
            return result.OrderBy(s => s.StartTime).ToList();
        }

        private static List<TimeSlot> ToUniversal(List<TimeSlot> slots)
        {
            return slots.Select(s => new TimeSlot { StartTime = s.StartTime.ToUniversalTime(), EndTime = s.EndTime.ToUniversalTime() }).ToList();
        }

        private static bool SameAddress(string first, string second)
        {
            return string.Compare(first, second, true) == 0;
        }

        private static List<MemberInfo> ReadEntries(byte[] data)
        {
            if (data == null)
            {
                return new List<MemberInfo>();
            }
            using (MemoryStream stream = new MemoryStream(data))
            {
                return (List<MemberInfo>)serializer.Deserialize(stream);
            }
        }

        private static byte[] WriteEntries(List<MemberInfo> entries)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, entries);
                return stream.ToArray();
            }
        }
    }
}
