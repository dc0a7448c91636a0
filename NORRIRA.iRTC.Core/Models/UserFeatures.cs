/*
 * User capabilities; holds only a video support flag.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public class UserFeatures
    {
        public bool SupportsVideo { get; set; }
    }
}
