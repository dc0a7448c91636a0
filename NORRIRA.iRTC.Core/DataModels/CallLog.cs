/*
 * Flat record of one logged call: start time, building, kiosk and apartment, the channel paths as
 * plain strings, an image key and the call's status.
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.DataModels
{
    public class CallLog
    {
        public int Id { get; set; }
        public string CallId { get; set; }
        public DateTime StartTime { get; set; }
        public string BuildingName { get; set; }
        public string NorriraKioskId { get; set; }
        public string FromChannel { get; set; }
        public string ToChannel { get; set; }
        public string SignallingChannel { get; set; }
        public string ImageKey { get; set; }
        public string ApartmentName { get; set; }
        /// <summary>
        /// Resolves to the DataModels CallState class, not the enum, because types in the enclosing
        /// namespace win over using directives.
        /// </summary>
        public CallState State { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
