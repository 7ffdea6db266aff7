/*
 * Base reply type carrying an error code and message for observers.
 */
using System;
namespace WelletraController
{
	public class ICommandResponse
	{
		public Int32 ErrorCode;
		public String ErrorMessage;

	}
}
