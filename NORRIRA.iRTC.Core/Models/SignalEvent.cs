/*
 * EventArgs payload for signalling: call id, description, optional exception, metadata, signal
 * type, and sender, recipient and conference channels.
 */
using System;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models {
	public class SignalEvent : EventArgs {
		public string CallId { get; set; }
		public string Description { get; set; }
		public Exception Exception { get; set; }
		public string MetaData { get; set; }
		public SignalType SignalType { get; set; }
		public Channel FromChannel { get; set; }
		public Channel ToChannel { get; set; }
		public Channel ConferenceChannel { get; set; }
	}
}
