/*
 * Pair of a session id and its stored data, both plain strings with lower-case property names.
 */
namespace NORRIRA.iRTC.Core.DataModels
{
    public class Session
    {
        public string sessionid { get; set; }
        public string sessiondata { get; set; }
    }
}
