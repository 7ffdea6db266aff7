/*
 * Base for calendar commands; holds the calendar service and returns -1 unless overridden.
 */
using LibNotifier;
using System;

namespace WelletraController
{
	public class CalendarCommand : AbstractCommand
	{
        public CalendarSystem.CalendarService calendar = null;

        public override Int32 Execute()
        {
            return -1;
        }
	}
}
