/*
 * Login reply adding whether the server authenticated the user.
 */
using System;

namespace WelletraController
{
	public class WelletraLoginResponse : ICommandResponse
	{
        public Boolean IsAuthenticated { get; set; }

    }
}
