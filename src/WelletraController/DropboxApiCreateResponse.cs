/*
 * Reply to DropboxApiCreateCommand, carrying the user settings it was run with.
 */
using LibAppSettings;

namespace WelletraController
{
	public class DropboxApiCreateResponse : ICommandResponse
	{
        public UserSettings userSettings;
	}
}
