/*
 * Reply giving how many selected folders were processed and how many uploaded successfully.
 */
using System;

namespace WelletraController
{
	public class SynchronizeNetworkResponse : ICommandResponse
	{
		public Int32 groupCount;
		public Int32 syncGroupCount;
			
	}
}
