/*
 * Reboot notification payload. Under DataContract only FromChannel and ToChannel are serialized,
 * leaving DateTime, Description, OnSuccess and OnFailure out.
 */
using System;
using System.Runtime.Serialization;
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    [DataContract]
    public class RebootDeviceNotificationArgs
    {
        [DataMember]
        public Channel FromChannel { get; set; }
        [DataMember]
        public Channel ToChannel { get; set; }
        public DateTime DateTime { get; set; }
        public string Description { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
