/*
 * One client's connection to the signalling server: the subscriber type, client and application
 * ids, a conferencing flag and the subscribed channel names.
 */
using System.Collections.Generic;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class SignallingServerConnection
    {
        public SubscriberType Type { get; set; }
        public string ClientId { get; set; }
        public string ApplicationId { get; set; }
        public bool IsConferencingSubscriber { get; set; }
        public List<string> SubscribedChannels { get; set; }

        /// <summary>
        /// Starts the list empty, so callers can add without a null check; the public setter can
        /// still replace it.
        /// </summary>
        public SignallingServerConnection()
        {
            SubscribedChannels = new List<string>();
        }
    }
}
