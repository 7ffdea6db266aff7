/*
 * Reads up to scheduleLimit appointments for one calendar and sends them to the observer. The
 * error code starts at 0 and becomes -1, with the service's message, when the service reports an
 * error, so the observer is notified in both cases. Only an exception skips notification and
 * returns -1.
 */
using LibAppSettings;
using LibNotifier;
using System;

namespace WelletraController
{
	public class GetAllAppointmentsCommand : CalendarCommand
	{
        public int scheduleLimit;
        public CalendarInfo calendarInfo;

        public override Int32 Execute() 
        {
            State check = SystemStatus.Instance().Check;
            try
            {
                GetAllAppointmentsResponse response = new GetAllAppointmentsResponse();

                calendar.Attach(observer);

				check = SystemStatus.Instance().Check;
                response.appointments = calendar.GetAllAppointments(calendarInfo, scheduleLimit);

                response.ErrorCode = 0;
                if (calendar.ErrorOccured)
                {
                    response.ErrorCode = -1;
                    response.ErrorMessage = calendar.ErrorMessage;
                }

                calendar.Notify(response);
                calendar.Detach(observer);
            }
            catch (Exception ex)
            {
                return -1;
            }

            return 0;
        }
    }
}
