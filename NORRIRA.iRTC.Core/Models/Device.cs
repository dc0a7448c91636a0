/*
 * Named device of a DeviceType; ToString joins id, name and type name with dashes, e.g.
 * "d1-Lobby-Ipad".
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class Device
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public DeviceType Type { get; set; }

        public override string ToString()
        {
            return $"{Id}-{Name}-{Type}";
        }
    }
}
