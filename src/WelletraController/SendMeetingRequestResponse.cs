/*
 * Reply with a success flag and a list of account addresses.
 */
using System;
using System.Collections.Generic;

namespace WelletraController
{
    public class SendMeetingRequestResponse : ICommandResponse
    {
        public Boolean isSuccess;
        public List<String> accountAddressList;
    }
}
