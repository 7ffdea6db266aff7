/*
 * Reply to SearchAvailabilityDatabaseCommand holding the availability bytes it fetched.
 */
using System;

namespace WelletraController
{
	public class SearchAvailabilityDatabaseResponse : ICommandResponse
	{
		public Byte[] data;
	}
}
