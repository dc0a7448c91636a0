/*
 * Identifies one ping by its own id and the call it belongs to.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class PingRequest {
		public string CallId { get; set; }
		public string PingId { get; set; }
	}
}
