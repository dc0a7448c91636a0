// ReSharper disable InconsistentNaming
namespace NORRIRA.iRTC.Core.Enum
{
    /// <summary>
    /// Call states used by Call, StateItem, DeviceState and CallEventArgs; every value is explicit,
    /// and they run without gaps from -1 to 30.
    /// </summary>
    public enum CallState
    {
        /// <summary>
        /// Unknown is -1, so default(CallState) and an unset field read as Inactive (0), not
        /// Unknown.
        /// </summary>
        Unknown = -1,
        Inactive=0,
        Connecting=1,
        Connected=2,
        Accepting=3,
        Accepted=4,
        InProgress=5,
        Declining=6,
        Declined=7,
        Expired=8,
        Ending=9,
        Ended=10,
        TimedOut=11,
        TimedOutAndHandled=12,
        ForceEnded = 13,
        ChannelBusy=14,
        CallAlreadyAnswered = 15,
        CallDoesNotExist = 16,
        PotsCallStarted = 17,
        PotsCallEnded = 18,
        AcceptedCall = 19,
        IncomingCall = 20,
        RingKiosk = 21,
        RingStarted = 22,
        CallAccepted = 23,
        CallSetup = 24,
        CallDeclined = 25,
        CallDeclineConfirmed = 26,
        CallEnded = 27,
        CannotConnect = 28,
        NotAvailable = 29,
        Outbound = 30
    }
}
