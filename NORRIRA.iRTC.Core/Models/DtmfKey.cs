/*
 * A DTMF key character paired with an integer duration.
 */
namespace NORRIRA.iRTC.Core.Models {
	public class DtmfKey {
		public char Key { get; set; }
		public int Duration { get; set; }
	}
}
