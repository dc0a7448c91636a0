/*
 * Kinds of end-user device, numbered from 1, so zero matches no named kind.
 */
namespace NORRIRA.iRTC.Core.Enum
{
    public enum DeviceType
    {
        LandPhone=1,
        AndroidPhone=2,
        IosPhone=3,
        Ipad=4,
        Computer=5,
        Desktop=6
    }
}
