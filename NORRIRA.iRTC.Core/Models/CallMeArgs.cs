/*
 * Three channels plus success and failure callbacks; JsonIgnore drops the callbacks when
 * serialized with Newtonsoft.Json.
 */
using FM;
using Newtonsoft.Json;

namespace NORRIRA.iRTC.Core.Models {
	public class CallMeArgs {
		public Channel DeviceChannel { get; set; }
		public Channel KioskChannel { get; set; }
		public Channel ApartmentChannel { get; set; }
		[JsonIgnore]
		public SingleAction<SignalEvent> OnSuccess { get; set; }
		[JsonIgnore]
		public SingleAction<SignalEvent> OnFailure { get; set; }
	}
}
