/*
 * Channel kinds; Channel(string) maps a path prefix such as "kiosk" onto these by case-insensitive
 * name.
 */
namespace NORRIRA.iRTC.Core.Enum
{
    public enum ChannelType
    {
        Unknown = -1,
        Apartment = 1,
        Device = 2,
        Kiosk = 3,
        Api = 4,
        TestProject = 5,
        Server = 6
    }
}
