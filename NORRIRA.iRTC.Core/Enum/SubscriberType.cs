/*
 * Subscriber kinds, where Unknown is -1 and Apartment through DesktopClient run 1 to 7.
 */
using System;

namespace NORRIRA.iRTC.Core.Enum
{
    public enum SubscriberType
    {
        Unknown = -1,
        Apartment = 1,
        Device,
        Kiosk,
        Api,
        TestProject,
        Conferencing,
        DesktopClient,
    }
}
