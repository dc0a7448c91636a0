/*
 * Payload for placing a call, with apartment, image, building, kiosk and extra-info fields and a
 * FromCallMe flag. Every member except OnSuccess and OnFailure is DataMember-marked, and each of
 * those members matches a Call member of the same name.
 */
using System.Runtime.Serialization;
using FM;

namespace NORRIRA.iRTC.Core.Models.Payloads
{
    [DataContract]
    public class PlaceCallArgs
    {
        [DataMember]
        public string CallId { get; set; }
        [DataMember]
        public Channel FromChannel { get; set;}
        [DataMember]
        public Channel ToChannel { get; set; }
        [DataMember]
        public string ApartmentNumber { get; set; }
        [DataMember]
        public string ImageId { get; set; }
        [DataMember]
        public string BuildingName { get; set; }
        [DataMember]
        public string NorriraKioskId { get; set; }
        [DataMember]
        public string AdditionalInfo { get; set; }
        [DataMember]
        public bool FromCallMe { get; set; }
        public SingleAction<SignalEvent> OnSuccess { get; set; }
        public SingleAction<SignalEvent> OnFailure { get; set; }
    }
}
