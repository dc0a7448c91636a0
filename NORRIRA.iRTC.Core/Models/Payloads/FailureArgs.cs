/*
 * Failure details: a message, an exception if one occurred, and a numeric response status code.
 */
using System;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class FailureArgs
    {
        public string Message { get; set; }

        public Exception Exception { get; set; }

        public int ResponseStatusCode { get; set; }
    }
}
