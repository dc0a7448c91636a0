/*
 * Signal kinds, with Unknown at -1 and the rest counting up from PlaceCall at 1 in declaration
 * order, so inserting a member shifts every implicit value after it.
 */
using System;

namespace NORRIRA.iRTC.Core.Enum
{
    public enum SignalType
    {
        Unknown = -1,
        PlaceCall = 1,
        Message,
        AcceptCall,
        DeclineCall,
        EndCall,
        DeadCall,
        TimedOut,
        AllDevicesTimedOut,
        CallAlreadyAnswered,
        TimerNotification,
        RecipientChannelBusy,
        ProximityNotification,
        OpenDoorNotification,
        DoorStatus,
        DoorStatusRequest,
        VideoMute,
        ForceEndCall,
        Ping,
        Pong,
        AcceptCallRequestGranted,
        AcceptCallRequestDenied,
        KioskRefreshData,
        SignallingError,
        DeviceRinging,
        SignallingStatus,
        ApplicationStatus,
        ForcedUnsubscribe,
        CallMe,
        KioskBusy,
        /// <summary>
        /// Set to 50 explicitly, leaving a gap after KioskBusy at 29.
        /// </summary>
        RebootDeviceNotification=50
    }
}
