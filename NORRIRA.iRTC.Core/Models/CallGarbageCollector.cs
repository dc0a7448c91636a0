/*
 * Two boolean flags, both false unless set, named for dead and long-running calls.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class CallGarbageCollector {
		public bool HandleDeadCalls { get; set; }

		public bool HandleLongRunningCalls { get; set; }
	}
}
