/*
 * Error codes where ERROR_NONE is 0, ERROR_UNKNOWN -1 and the in-progress-call code 1.
 */
using System;

namespace NORRIRA.iRTC.Core.Enum
{
    public enum ErrorCode
    {
        ERROR_UNKNOWN = -1,
        ERROR_NONE,
        ERROR_CHANNEL_HAS_CALL_IN_PROGRESS
    }
}
