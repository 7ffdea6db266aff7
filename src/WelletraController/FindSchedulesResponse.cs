/*
 * Reply to FindSchedulesCommand holding the time slots FindSchedules returned.
 */
using LibNotifier;
using System.Collections.Generic;

namespace WelletraController
{
	public class FindSchedulesResponse : ICommandResponse
	{
		public List<TimeSlot> schedules;
	}
}
