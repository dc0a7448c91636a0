/*
 * Event arguments for an outgoing call: a description, the call and any exception.
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class OutgoingCallResponse : EventArgs
    {
        public string Description { get; set; }

        public Call Call { get; set; }

        public Exception Exception { get; set; }
    }
}
