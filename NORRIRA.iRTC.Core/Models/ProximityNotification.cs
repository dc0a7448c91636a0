/*
 * Internal type with no members, visible only inside this assembly.
 */
namespace NORRIRA.iRTC.Core.Models
{
    internal class ProximityNotification
    {
    }
}
