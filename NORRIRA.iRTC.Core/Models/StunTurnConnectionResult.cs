/*
 * Outcome of a STUN/TURN connection attempt: a flag plus any exception.
 */
using System;

namespace NORRIRA.iRTC.Core.Models
{
    public class StunTurnConnectionResult
    {
        public bool Result { get; set; }

        public Exception Exception { get; set; }
    }
}
