/*
 * Defines the call record exchanged between parties and a small sender descriptor. Call is a
 * DataContract, and every one of its members is DataMember-marked, so all of them serialize.
 * Endpoints are Channel objects holding a prefix and id, while client ids are plain strings.
 * CallSender pairs a sender's channel string and id with an IChannel implementation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    [DataContract]
    public class Call
    {
        [DataMember]
        public string CallId { get; set; }
        [DataMember]
        public string FromClientId { get; set; }
        [DataMember]
        public Channel FromChannel { get; set; }
        [DataMember]
        public Channel ToChannel { get; set; }
        [DataMember]
        public string ToClientId { get; set; }
        [DataMember]
        public Channel ConferenceChannel { get; set; }
        [DataMember]
        public string ApartmentNumber { get; set; }
        [DataMember]
        public DateTime StartTime { get; set; }
        /// <summary>
        /// This is the enum CallState, since this namespace has no CallState class and imports the
        /// Enum namespace.
        /// </summary>
        [DataMember]
        public CallState State { get; set; }
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// Starts null, not as an empty list, so readers must null-check it before enumerating.
        /// </summary>
        [DataMember]
        public List<string> ConferenceUsers { get; set; } = null;
        [DataMember]
        public string BuildingName { get; set; }
        [DataMember]
        public string NorriraKioskId { get; set; }
        [DataMember]
        public string AdditionalInfo { get; set; }
        [DataMember]
        public string ImageId { get; set; }
        [DataMember]
        public bool FromCallMe { get; set; }
        [DataMember]
        public string MetaData { get; set; }
    }

    public class CallSender
    {
        public string SenderChannel { get; set; }
        public string SenderId { get; set; }
        /// <summary>
        /// Typed as the interface, unlike Call's concrete Channel members, so it can hold an
        /// ApartmentChannel or a KioskChannel.
        /// </summary>
        public Interfaces.IChannel Channel { get; set; }
    }
}
