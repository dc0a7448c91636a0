/*
 * Plain arguments pairing a device channel and a kiosk channel with a call id, plus OnSuccess and
 * OnFailure members.
 */
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class DeviceRingingArgs 
    {
        public Channel DeviceChannel { get; set; }
        public Channel KioskChannel { get; set; }

        public string CallId { get; set; }

        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
