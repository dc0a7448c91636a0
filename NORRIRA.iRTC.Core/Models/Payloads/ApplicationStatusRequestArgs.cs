/*
 * Application status request holding the sender channel and application id, plus a description and
 * OnSuccess and OnFailure members of type SingleAction<SignalEvent>.
 */
using System.Runtime.Serialization;
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class ApplicationStatusRequestArgs
    {
        [DataMember]
        public Channel FromChannel { get; set; }
        [DataMember]
        public string ApplicationId { get; set; }

        public string Description { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
