/*
 * Log levels numbered 1 to 6, rising from Debug up to None.
 */
namespace NORRIRA.iRTC.Core.Enum
{
    public enum LogLevel
    {
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5,
        None = 6,
    }
}
