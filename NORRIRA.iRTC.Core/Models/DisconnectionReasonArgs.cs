/*
 * Event arguments carrying a free-text disconnection reason.
 */
using System;

namespace NORRIRA.iRTC.Core.Models
{
    public class DisconnectionReasonArgs : EventArgs
    {
        public string DisconnectionReason { get; set; }
    }
}
