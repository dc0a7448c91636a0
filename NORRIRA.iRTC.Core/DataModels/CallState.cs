/*
 * Call status row with a numeric code, name, description and active flag; CallLog.State uses this
 * class.
 */
namespace NORRIRA.iRTC.Core.DataModels
{
    public class CallState
    {
        public int CallStateId { get; set; }
        public string Name { get; set; }
        public int Code { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
    }
}
