/*
 * Registration reply adding a flag for whether registration succeeded.
 */
using System;

namespace WelletraController
{
	public class WelletraRegisterResponse : ICommandResponse
	{
        public Boolean IsRegistered { get; set; }

    }
}
