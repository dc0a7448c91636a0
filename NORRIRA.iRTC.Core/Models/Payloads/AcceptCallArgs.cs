/*
 * Payload for accepting a call. The call and device ids and the from, to, apartment and conference
 * channels are serialized. OnSuccess and OnFailure lack DataMember, so DataContract serialization
 * leaves them out.
 */
using System.Runtime.Serialization;
using FM;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    [DataContract]
    public class AcceptCallArgs
    {
        [DataMember]
        public string CallId { get; set; }
        [DataMember]
        public string DeviceId { get; set; }
        [DataMember]
        public Channel FromChannel { get; set; }
        [DataMember]
        public Channel ToChannel { get; set; }
        [DataMember]
        public Channel ApartmentChannel { get; set; }
        [DataMember]
        public Channel ConferenceChannel { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
