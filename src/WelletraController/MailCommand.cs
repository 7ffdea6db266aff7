/*
 * Base for mail commands; holds the mail service and returns -1 unless overridden.
 */
using System;
using LibNotifier;

namespace WelletraController
{
    public class MailCommand : AbstractCommand
    {
        public MailSystem.MailService mailService = null;

		public override Int32 Execute()
		{
            return -1;
		}
    }
}
