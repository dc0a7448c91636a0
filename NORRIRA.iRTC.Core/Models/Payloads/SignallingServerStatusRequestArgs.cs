/*
 * Signalling server status request. Only FromChannel is serialized under DataContract;
 * Description, OnSuccess and OnFailure are not.
 */
using System.Runtime.Serialization;
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    [DataContract]
    public class SignallingServerStatusRequestArgs
    {
        [DataMember] 
        public Channel FromChannel { get; set; }
        public string Description { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
