/*
 * Reply carrying only a success flag beyond the shared error fields.
 */
using System;

namespace WelletraController
{
	public class SendMailResponse : ICommandResponse
	{
		public Boolean isSuccess;
	}
}
