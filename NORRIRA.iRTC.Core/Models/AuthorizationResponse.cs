/*
 * Result of an authorization check: whether access was granted, the subscriber kind and
 * application, the signalling server and protocol versions, and conferencing membership.
 */
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class AuthorizationResponse
    {
        public bool Authorized { get; set; }
        public SubscriberType SubscriberType { get; set; }
        public string ApplicationId { get; set; }
        public string SignallingServer { get; set; }
        public string SignalingVersion { get; set; }
        public string WebsyncVersion { get; set; }
        public bool IsConferencingSubscriber { get; set; }
        public string Description { get; set; }
    }
}
