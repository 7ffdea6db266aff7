/*
 * Calls dropBox.CreateDropboxApi with the given user settings and sends its error code, along with
 * those settings, to the observer in a DropboxApiCreateResponse. The observer is attached before
 * the call and detached after Notify. Any exception returns -1 without notifying.
 */
using CloudSystem;
using LibAppSettings;
using LibNotifier;
using System;

namespace WelletraController
{
	public class DropboxApiCreateCommand : DropboxCommand
	{
        public UserSettings userSettings;

        public override Int32 Execute()
        {
            try
            {
                dropBox.Attach(observer);
                DropboxApiCreateResponse response = new DropboxApiCreateResponse();

                State check = SystemStatus.Instance().Check;
                response.ErrorCode = dropBox.CreateDropboxApi(userSettings);
                response.userSettings = userSettings;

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
