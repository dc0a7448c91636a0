/*
 * A SignalEvent extended with the id of the placed call.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public class PlaceCallResult : SignalEvent
    {
        public string CallId { get; set; }
    }
}
