/*
 * Signalling message between clients, naming the call, the signal kind and the sender, the from,
 * to, apartment and conference channels, a description and metadata. Every member is
 * DataMember-marked, and the three explicit Name values equal their property names, so the
 * serialized names match the other members' style.
 */
using System.Runtime.Serialization;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    [DataContract]
    public class Signal
    {
        [DataMember]
        public string CallId { get; set; }
        [DataMember]
        public SignalType SignalType { get; set; }
        [DataMember]
        public string FromClientId { get; set; }
        [DataMember(Name = "FromChannel")]
        public Channel FromChannel { get; set; }

        [DataMember(Name = "ToChannel")]
        public Channel ToChannel { get; set; }

        [DataMember(Name = "ApartmentChannel")]
        public Channel ApartmentChannel { get; set; }

        [DataMember]
        public Channel ConferenceChannel { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string MetaData { get; set; }
    }
}
