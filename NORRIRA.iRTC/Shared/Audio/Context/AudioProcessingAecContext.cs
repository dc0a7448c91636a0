/*
 * Builds a software echo-cancelling processor at 16 kHz mono for derived AEC contexts.
 */
using FM.IceLink;
using FM.IceLink.AudioProcessing;

namespace NORRIRA.iRTC.Shared.Audio.Context
{
    public abstract class AudioProcessingAecContext : BaseAecContextWithAudioSource
    {
        protected override AecPipe CreateProcessor()
        {
            var config = new AudioConfig(16000, 1);
            return new AecProcessor(config, GetMinimumTailLength(config));
        }

        /// <summary>
        /// Derived classes may override this tail length; the default is 10.
        /// </summary>
        protected virtual int GetMinimumTailLength(AudioConfig config) => 10;
    }
}
