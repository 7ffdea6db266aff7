/*
 * Base for commands acting through a Dropbox instance; returns -1 unless overridden.
 */
using System;
using CloudSystem;


namespace WelletraController
{
	public class DropboxCommand : AbstractCommand
	{
		public Dropbox dropBox = null;

		public override Int32 Execute()
		{
            return -1;
		}
	}
}
