/*
 * Fetches the availability data stored under folderPath, using WelletraSystem's current user
 * settings, and sends the bytes to the observer in a SearchAvailabilityDatabaseResponse. The
 * observer is attached before the search and detached after Notify. An exception returns -1 and
 * sends nothing.
 */
using WelletraController;
using LibAppSettings;
using LibNotifier;
using System;

namespace WelletraController
{
	public class SearchAvailabilityDatabaseCommand : DropboxCommand
	{
        public string folderPath;

        public override Int32 Execute()
        {
            try
            {
                dropBox.Attach(observer);
				
                UserSettings userSettings = WelletraSystem.Instance().GetUserSettings();
				State check = SystemStatus.Instance().Check;
                Byte[] data = dropBox.SearchAvailablilityDatabase(folderPath, userSettings);
                SearchAvailabilityDatabaseResponse response = new SearchAvailabilityDatabaseResponse();
                response.data = data;
                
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
