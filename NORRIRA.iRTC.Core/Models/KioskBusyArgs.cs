/*
 * Device and kiosk channels plus result callbacks; ValidateKioskBusyArgs requires both channels
 * non-null.
 */
using FM;

namespace NORRIRA.iRTC.Core.Models {
	public class KioskBusyArgs {
		public Channel DeviceChannel { get; set; }
		public Channel KioskChannel { get; set; }
		public SingleAction<SignalEvent> OnSuccess { get; set; }
		public SingleAction<SignalEvent> OnFailure { get; set; }
	}
}
