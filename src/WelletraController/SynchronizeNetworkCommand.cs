/*
 * Synchronises the current user's availability across several Dropbox shared folders in one run.
 * For each index in SelectedGroupList, that folder's availability data is fetched and merged into
 * its members. The user's entry is found or added, filled with working hours, block slots and free
 * slots, and the data is uploaded again. Each index in RemovedGroupList then has the user's entry
 * deleted from that folder's data, and the data is uploaded. The response counts processed and
 * successfully uploaded selected folders, and the removed list is cleared only when no exception
 * occurs.
 */
using WelletraController;
using LibAppSettings;
using LibNotifier;
using System;
using System.Collections.Generic;

namespace WelletraController
{
	public class SynchronizeNetworkCommand : DropboxCommand
	{
        public CalendarSystem.CalendarService calendar = null;

        public override Int32 Execute()
        {
            State check = SystemStatus.Instance().Check;
            try
 		    {
                dropBox.Attach(observer);
				
				List<SharedItemInfo> sharedList = WelletraSystem.Instance().GetDropboxSharedFolderList();

				List<TimeSlot> blockList = new List<TimeSlot>();
				List<TimeSlot> freeList = new List<TimeSlot>();
				SynchronizeNetworkResponse response = new SynchronizeNetworkResponse();
				// groupCount counts selected folders that reached the upload, while syncGroupCount
				// counts only uploads that returned true. For example, three folders with one
				// failed upload give 3 and 2.
				Int32 groupCount = 0;
				Int32 syncGroupCount = 0;
                UserSettings userSettings = WelletraSystem.Instance().GetUserSettings();
                String userEmailAddress = userSettings.DropboxEmailAddress;
                
                List<Int32> groupList = WelletraSystem.Instance().SelectedGroupList;

                // A null or empty selection skips straight to the removal pass.
                if (groupList != null && groupList.Count > 0)
                {
                    foreach (Int32 selectedIndex in groupList)
                    {
                        check = SystemStatus.Instance().Check;
                        // Indexes are positions in the shared-folder list read above; an index
                        // outside it throws and ends the run with -1.
                        SharedItemInfo sharedItemInfo  = sharedList[selectedIndex];

                        Byte[] availabilityDatabase = dropBox.SearchAvailablilityDatabase(sharedItemInfo.FullPath, userSettings);

                        check = SystemStatus.Instance().Check;
                        dropBox.UpdateSharedFolderWithAvailabilityInfo(availabilityDatabase, sharedItemInfo, userEmailAddress);

                        MemberInfo currentMemberInfo = new MemberInfo();

                        // The first member flagged IsLoggedIn is reused. Otherwise a new entry
                        // with the user's Dropbox email and display name is appended to the
                        // folder.
                        bool isLoggedInMember = false;
                        foreach (MemberInfo memInfo in sharedItemInfo.MemberInfo)
                        {
                            check = SystemStatus.Instance().Check;
                            if (memInfo.IsLoggedIn)
                            {
                                currentMemberInfo = memInfo;
                                isLoggedInMember = true;
                                break;
                            }
                        }

                        if (!isLoggedInMember)
                        {
                            currentMemberInfo.IsLoggedIn = true;
                            currentMemberInfo.EmailAddress = userSettings.DropboxEmailAddress;
                            currentMemberInfo.Name = userSettings.DropboxDisplayName;

                            sharedItemInfo.MemberInfo.Add(currentMemberInfo);
                        }

						check = SystemStatus.Instance().Check;
						WelletraSystem.Instance().UpdateMemberInformation(sharedItemInfo);

                        // Block slots are read back from the fetched data for the user's email,
                        // not from the calendar; with no data the user starts with none.
                        if (availabilityDatabase != null)
                        {
                            currentMemberInfo.BlockSlots = dropBox.GetLoginMemberInfoFromData(availabilityDatabase, userEmailAddress);
                        }
                        else
                        {
                            currentMemberInfo.BlockSlots = new List<TimeSlot>();
                        }
                        dropBox.SetWorkingHourToLoggedInMember(currentMemberInfo, calendar.TimeZoneId, calendar.WorkHour.StartTimeInMinute, calendar.WorkHour.EndTimeInMinute);
                        // Slots are treated as UTC and converted to local time before
                        // WelletraSystem receives them as its block list.
                        currentMemberInfo.BlockSlots = DateTimeConverter.ConvertTimeZoneForTimeSlots(currentMemberInfo.BlockSlots, TimeZoneInfo.Utc, TimeZoneInfo.Local);
                        WelletraSystem.Instance().SetBlockList(currentMemberInfo.BlockSlots);

						check = SystemStatus.Instance().Check;
 						freeList = calendar.FindAvailableSlots(30);
                        // Free slots are replaced for each folder, not accumulated across folders.
                        currentMemberInfo.FreeSlots = new List<TimeSlot>();
						currentMemberInfo.FreeSlots.AddRange(freeList);

                        availabilityDatabase = dropBox.UpdateAvailabilityDatabase(currentMemberInfo, availabilityDatabase);

						check = SystemStatus.Instance().Check;
						Boolean isSynchronized = dropBox.UploadAvailabilityInformation(sharedItemInfo.FullPath, availabilityDatabase, userSettings);
						
						groupCount++;
						check = SystemStatus.Instance().Check;
						if (isSynchronized)
						{
							syncGroupCount++;
						}
                    }
                }
                // The removal pass runs after all selected folders, whatever their upload results.
                List<Int32> removeGroupList = WelletraSystem.Instance().RemovedGroupList;
                if (removeGroupList != null && removeGroupList.Count > 0)
                {
                    foreach (Int32 selectedIndex in removeGroupList)
                    {
                        check = SystemStatus.Instance().Check;
                        SharedItemInfo sharedItemInfo = sharedList[selectedIndex];

                        Byte[] availabilityDatabase = dropBox.SearchAvailablilityDatabase(sharedItemInfo.FullPath, userSettings);

                        check = SystemStatus.Instance().Check;
                        dropBox.UpdateSharedFolderWithAvailabilityInfo(availabilityDatabase, sharedItemInfo, userEmailAddress);

                        // Folders without availability data are only merged; nothing is deleted or
                        // uploaded for them.
                        if (availabilityDatabase != null)
                        {
                            Boolean isLoggedInMember = false;
                            MemberInfo currentMemberInfo = new MemberInfo();

                            foreach (MemberInfo memInfo in sharedItemInfo.MemberInfo)
                            {
                                check = SystemStatus.Instance().Check;
                                if (memInfo.IsLoggedIn)
                                {
                                    currentMemberInfo = memInfo;
                                    isLoggedInMember = true;
                                    break;
                                }
                            }

                            // Here a missing entry is filled in but not added to the folder's
                            // members; it is only passed to DeleteAvailabilityDatabase.
                            if (!isLoggedInMember)
                            {
                                currentMemberInfo.IsLoggedIn = true;
                                currentMemberInfo.EmailAddress = userSettings.DropboxEmailAddress;
                                currentMemberInfo.Name = userSettings.DropboxDisplayName;
                            }

                            availabilityDatabase = dropBox.DeleteAvailabilityDatabase(currentMemberInfo, availabilityDatabase);

                            check = SystemStatus.Instance().Check;
                            // This upload result is not counted in the response.
                            dropBox.UploadAvailabilityInformation(sharedItemInfo.FullPath, availabilityDatabase, userSettings);
                        }
                    }
                }

                response.groupCount = groupCount;
				response.syncGroupCount = syncGroupCount;

				dropBox.Notify(response);
                dropBox.Detach(observer);

                // Cleared after notifying, so these folders are not processed for removal again on
                // the next run; an exception before this leaves the list in place.
                WelletraSystem.Instance().RemovedGroupList = null;
            }
            catch (Exception ex)
            {
                return -1;
            }

            return 0;
        }
    }
}
