/*
 * Marks an accept-call outcome; adds nothing to the inherited SignalEvent fields.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class AcceptCallResult : SignalEvent {
	}
}
