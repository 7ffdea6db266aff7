/*
 * Publishes the current user's calendar availability to one Dropbox shared folder chosen by
 * sharedFolderIndex. It fetches the folder's availability data, merges it into the folder's
 * members, finds or adds the current user's entry, and records the members in WelletraSystem. That
 * entry then gets the calendar's working hours, block list and free slots, which are written into
 * the data. The data is uploaded, and the response reports whether the upload succeeded. An
 * exception at any step returns -1 without notifying.
 */
using WelletraController;
using LibAppSettings;
using LibNotifier;
using System;
using System.Collections.Generic;

namespace WelletraController
{
	public class SynchronizeCommand : DropboxCommand
	{
        public CalendarSystem.CalendarService calendar = null;
        public Int32 sharedFolderIndex;

        public override Int32 Execute()
        {
            State check = SystemStatus.Instance().Check;
            try
 		    {
                dropBox.Attach(observer);

				List<SharedItemInfo> sharedList = WelletraSystem.Instance().GetDropboxSharedFolderList();
				SharedItemInfo sharedItemInfo = sharedList[sharedFolderIndex];

                UserSettings userSettings = WelletraSystem.Instance().GetUserSettings();
				check = SystemStatus.Instance().Check;
				Byte[] availabilityDatabase = dropBox.SearchAvailablilityDatabase(sharedItemInfo.FullPath, userSettings);
                dropBox.UpdateSharedFolderWithAvailabilityInfo(availabilityDatabase, sharedItemInfo, userSettings.DropboxEmailAddress);

				check = SystemStatus.Instance().Check;
                bool isLoggedInMember = false;
                // Used as-is only when no member is flagged IsLoggedIn; otherwise it is replaced
                // by the first member that is.
                MemberInfo currentMemberInfo = new MemberInfo();
                foreach (MemberInfo memInfo in sharedItemInfo.MemberInfo)
                {
                    if (memInfo.IsLoggedIn)
                    {
                        currentMemberInfo = memInfo;
                        isLoggedInMember = true;
                        break;
                    }
                }

                // A missing entry is built from the Dropbox email and display name and appended,
                // so the folder has an entry for the current user after this step.
                if (!isLoggedInMember)
                {
                    currentMemberInfo.IsLoggedIn = true;
                    currentMemberInfo.EmailAddress = userSettings.DropboxEmailAddress;
                    currentMemberInfo.Name = userSettings.DropboxDisplayName;

                    sharedItemInfo.MemberInfo.Add(currentMemberInfo);
                }

				check = SystemStatus.Instance().Check;
				WelletraSystem.Instance().UpdateMemberInformation(sharedItemInfo);

                dropBox.SetWorkingHourToLoggedInMember(currentMemberInfo, calendar.TimeZoneId, calendar.WorkHour.StartTimeInMinute, calendar.WorkHour.EndTimeInMinute);

                // Fresh lists are assigned, so slots from an earlier sync are replaced rather than
                // added to.
                currentMemberInfo.BlockSlots = new List<TimeSlot>();
                currentMemberInfo.BlockSlots.AddRange(calendar.BlockList);
                currentMemberInfo.FreeSlots = new List<TimeSlot>();

				check = SystemStatus.Instance().Check;
                List<TimeSlot> freeList = calendar.FindAvailableSlots(30);
                currentMemberInfo.FreeSlots.AddRange(freeList);

                availabilityDatabase = dropBox.UpdateAvailabilityDatabase(currentMemberInfo, availabilityDatabase);
                SynchronizeResponse response = new SynchronizeResponse();
                
                check = SystemStatus.Instance().Check;
				response.isSynchronized = dropBox.UploadAvailabilityInformation(sharedItemInfo.FullPath, availabilityDatabase, userSettings);
                dropBox.Notify(response);

                dropBox.Detach(observer);
            }
            catch (Exception ex)
            {
                return -1;
            }

            return 0;
        }
    }
}
