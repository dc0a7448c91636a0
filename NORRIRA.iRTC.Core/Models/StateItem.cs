/*
 * Pairs a Call with who answered it and a CallState enum value.
 */
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models
{
    public class StateItem
    {
        public Call Call { get; set; }
        public string AnsweredBy { get; set; }
        public CallState ChannelState { get; set; }
    }
}
