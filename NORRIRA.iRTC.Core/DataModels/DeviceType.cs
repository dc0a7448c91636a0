/*
 * Lookup row for a device type: numeric id, description and an active flag.
 */
namespace NORRIRA.iRTC.Core.DataModels
{
    public class DeviceType
    {
        public int DeviceTypeId { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
    }
}
