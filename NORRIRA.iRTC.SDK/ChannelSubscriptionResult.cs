/*
 * Carries a channel string, a boolean result and a message together, with no logic of its own.
 */
namespace NORRIRA.iRTC.SDK
{
    internal class ChannelSubscriptionResult
    {
        public bool Result { get; set; }
        public string Channel { get; set; }
        public string Message { get; set; }
    }
}
