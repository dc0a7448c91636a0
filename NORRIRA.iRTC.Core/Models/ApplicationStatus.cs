/*
 * Holds the connection flag, subscriber type and channel names that DisplayApplicationStatus
 * renders; the constructor starts the list empty.
 */
using System.Collections.Generic;
using NORRIRA.iRTC.Core.Enum;

namespace NORRIRA.iRTC.Core.Models {
	public class ApplicationStatus {
		public ApplicationStatus() {
			SubscribedChannels = new List<string>();
		}

		public bool Connected { get; set; }
		public SubscriberType Type { get; set; }
		public List<string> SubscribedChannels { get; set; }
	}
}
