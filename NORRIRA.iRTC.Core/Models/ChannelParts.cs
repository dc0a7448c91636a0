/*
 * Prefix and id that GetChannelParts takes from a channel path.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class ChannelParts {
		public string Id { get; set; }
		public string Prefix { get; set; }
	}
}
