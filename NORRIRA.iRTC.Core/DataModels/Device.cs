/*
 * Record tying a device id to a user, with a numeric device type id, description and active flag.
 */
namespace NORRIRA.iRTC.Core.DataModels
{
    public class Device
    {
        public string DeviceId { get; set; }
        public string NorriraUserId { get; set; }
        public int DeviceTypeId { get; set; }
        public  string Description { get; set; }
        public bool Active { get; set; }
    }
}
