/*
 * Event arguments for a call event: display name, user features, video support, a CallState value
 * and an extra data string.
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    public class CallEventArgs : EventArgs
    {
        public string DisplayName { get; set; }
        public UserFeatures UserFeatures { get; set; }
        public bool SupportsVideo { get; set; }
        public CallState CallState { get; set; }
        public string Data { get; set; }
    }
}
