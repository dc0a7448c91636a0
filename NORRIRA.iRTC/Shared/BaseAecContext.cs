/*
 * Abstract echo-cancellation context base that routes its output mixer into a Sink.
 */
using FM.IceLink;
using FM.IceLink.NAudio;

namespace NORRIRA.iRTC.Shared
{
	public abstract class BaseAecContext : AecContext
	{
		protected override AudioSink CreateOutputMixerSink (AudioConfig audioConfig)
		{
			// The sink takes the same audio config the mixer was given.
			return new Sink (audioConfig);
		}
		
	}
}
