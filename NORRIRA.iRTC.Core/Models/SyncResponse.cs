/*
 * Holds one string, FirstResponse, with no other members or logic.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public class SyncResponse 
    {
        public string FirstResponse { get; set; }
    }
}
