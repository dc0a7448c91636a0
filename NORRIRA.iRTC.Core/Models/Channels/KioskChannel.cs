/*
 * IChannel for a kiosk whose path always uses the literal "kiosk" segment, ignoring Prefix and
 * BuildingId.
 */
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Interfaces;

namespace NORRIRA.iRTC.Core.Models.Channels
{
    public class KioskChannel : IChannel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Prefix { get; set; }

        public string BuildingId { get; set; }

        public string ChannelPath()
        {
            const string separator = "/";
            // Id "K1" gives "/kiosk/K1", which Channel(string) maps to ChannelType.Kiosk.
            var path = $"{separator}kiosk{separator}{Id}";
            return path;
        }

    }
}
