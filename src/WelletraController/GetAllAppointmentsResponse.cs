/*
 * Reply to GetAllAppointmentsCommand; appointments stays null until the command fills it.
 */
using LibNotifier;
using System;
using System.Collections.Generic;

namespace WelletraController
{
	public class GetAllAppointmentsResponse : ICommandResponse
	{
        public List<Appointment> appointments = null;
        public Boolean isLoginSuccess;
			
	}
}
