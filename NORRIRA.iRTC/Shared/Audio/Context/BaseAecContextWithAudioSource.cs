/*
 * Adds a factory for the matching audio capture source to the AEC context.
 */
using FM.IceLink;

namespace NORRIRA.iRTC.Shared.Audio.Context
{
    public abstract class BaseAecContextWithAudioSource : BaseAecContext
    {
        public abstract AudioSource CreateAudioSource(AudioConfig config, bool aecDisabled);
    }
}
