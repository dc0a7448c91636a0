/*
 * Kiosk refresh request carrying the sender channel, the Kiosks and DataSets string arrays, a
 * description, and OnSuccess and OnFailure.
 */
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class KioskRefreshArgs 
    {
        public Channel FromChannel { get; set; }
        public string[] Kiosks { get; set; }
        public string[] DataSets { get; set; }
        public string Description { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
