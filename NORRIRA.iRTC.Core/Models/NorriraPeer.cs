/*
 * Pairs a call id with a peer id, both plain strings.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class NorriraPeer {
		public string CallId { get; set; }
		public string PeerId { get; set; }
	}
}
