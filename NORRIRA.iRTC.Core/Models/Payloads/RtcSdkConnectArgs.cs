/*
 * Settings for connecting to a WebSync server: the URL, retry mode, application id, subscriber
 * type, token and an authorization override flag. Every member is serialized under DataContract.
 */
using System;
using System.Runtime.Serialization;
using FM;
using FM.WebSync;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    [DataContract]
    public class RtcSdkConnectArgs
    {
        [DataMember]
        public string WebsyncServerUrl { get; set; }

        [DataMember]
        public ConnectRetryMode RetryMode { get; set; }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public SubscriberType SubscriberType { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public bool OverrideAuthorization { get; set; }

        /// <summary>
        /// Nullable, so "no timeout given" is distinct from a zero timeout.
        /// </summary>
        [DataMember]
        public TimeSpan? RequestTimeout { get; set; }

        /// <summary>
        /// Defaults to TimeSpan.MaxValue, the largest TimeSpan, not zero.
        /// </summary>
        [DataMember]
        public TimeSpan MaxTimeForRetryBackoff { get; set; } = TimeSpan.MaxValue;

        /// <summary>
        /// Nullable, so an unset value is distinct from false.
        /// </summary>
        [DataMember]
        public bool? Synchronous { get; set; }
    }
}
