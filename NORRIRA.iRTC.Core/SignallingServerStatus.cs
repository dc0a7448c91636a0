/*
 * Server summary that DisplaySignallingStatus renders; Connections has no initializer, so it
 * starts null.
 */
using System.Collections.Generic;

namespace NORRIRA.iRTC.Core {
	public class SignallingServerStatus {
		public bool Connected { get; set; }
		public List<Models.SignallingServerConnection> Connections { get; set; }
		public int Requests { get; set; }
		public int ActiveCalls { get; set; }
	}
}
