/*
 * A Device together with its current value from the CallState enum.
 */
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class DeviceState : Device
    {
        public CallState State { get; set; }
    }
}
