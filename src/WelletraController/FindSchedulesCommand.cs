/*
 * Finds meeting times for selected members of one Dropbox shared folder and sends them to the
 * observer. The folder is picked by sharedFolderIndex from WelletraSystem's list, and its
 * availability data is fetched and merged into its member records. Members who are available,
 * selected and have free slots are then passed to FindSchedules with the UTC window and duration.
 * Any exception, including an index outside the list, returns -1 with no notification.
 */
using LibAppSettings;
using LibNotifier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelletraController
{
    public class FindSchedulesCommand: DropboxCommand
    {
        public Int32 duration;
        public Int32 sharedFolderIndex;
        public DateTime availableStartDateInUtc;
        public DateTime availableEndDateInUtc;

        public override Int32 Execute() 
        {
            State check = SystemStatus.Instance().Check;
            try
            {
                dropBox.Attach(observer);

                FindSchedulesResponse response = new FindSchedulesResponse();
                List<SharedItemInfo> sharedList =  WelletraSystem.Instance().GetDropboxSharedFolderList();
                SharedItemInfo item = sharedList[sharedFolderIndex];
                UserSettings userSettings = WelletraSystem.Instance().GetUserSettings();

				check = SystemStatus.Instance().Check;			
                Byte[] availabilityDatabase = dropBox.SearchAvailablilityDatabase(item.FullPath, userSettings);

                dropBox.UpdateSharedFolderWithAvailabilityInfoForSelectedUsers(availabilityDatabase, item, userSettings.DropboxEmailAddress);
                
				check = SystemStatus.Instance().Check;			
				// The filter runs after the merge above, so it reads member data as that call left
				// it.
				List<MemberInfo> selectedMemberList = item.MemberInfo.Where(m => m.AvailablityStatus && m.IsSelected && m.FreeSlots.Count != 0).ToList();
                response.schedules = dropBox.FindSchedules(selectedMemberList, availableStartDateInUtc, availableEndDateInUtc, duration, true);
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
