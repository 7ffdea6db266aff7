/*
 * Reply flagging whether the availability upload for one folder succeeded.
 */
using System;

namespace WelletraController
{
	public class SynchronizeResponse : ICommandResponse
	{
		public Boolean isSynchronized;
			
	}
}
