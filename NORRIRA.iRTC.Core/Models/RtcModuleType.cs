/*
 * Module kinds, where Unknown is 0 and so is the enum's default value.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public enum RtcModuleType
    {
        Unknown = 0,
        Executable,
        Module,
        Server
    }
}
