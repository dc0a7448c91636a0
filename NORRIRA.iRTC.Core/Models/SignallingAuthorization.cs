/*
 * Authorization settings for a signalling connection: subscriber type, application id, token, an
 * override flag and a conferencing-subscriber flag.
 */
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class SignallingAuthorization
    {
        public SubscriberType SubscriberType { get; set; }
        public string ApplicationId { get; set; }
        public string Token { get; set; }
        public bool OverrideAuthorization { get; set; }
        public bool IsConferencingSubsciber { get; set; }
    }
}
