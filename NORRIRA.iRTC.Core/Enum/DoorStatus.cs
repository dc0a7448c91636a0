/*
 * Door states, with Unknown at -1 and the others numbered 1 to 6.
 */
using System;

namespace NORRIRA.iRTC.Core.Enum
{
    public enum DoorStatus
    {
        Unknown = -1,
        Locked = 1,
        Unlocked,
        Open,
        Opening,
        Close,
        Closing
    }
}
