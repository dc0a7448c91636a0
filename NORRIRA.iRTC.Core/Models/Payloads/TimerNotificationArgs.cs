/*
 * Call timer notification payload. Under DataContract only CallId and the two channels are
 * serialized, so the timing fields, description, OnSuccess and OnFailure stay local.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    [DataContract]
    public class TimerNotificationArgs
    {
        [DataMember] 
        public string CallId { get; set; }
        [DataMember]
        public Channel FromChannel { get; set; }
        [DataMember]
        public Channel ToChannel { get; set; }
        public int TimeLeftInSeconds { get; set; }
        public int CallDurationTimeInSeconds { get; set; }
        /// <summary>
        /// Nullable, so a missing percentage is distinct from 0.
        /// </summary>
        public double? PercentageTimeRemaining { get; set; }
        public string Description { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
