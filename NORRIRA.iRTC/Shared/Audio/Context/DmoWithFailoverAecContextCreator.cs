/*
 * Chooses between a DMO-based and an NAudio-based AEC context, falling back to NAudio when DMO is
 * disabled or unsupported. Each context pairs its echo processor with a capture source. With AEC
 * enabled, both ask for 16 kHz mono capture; with AEC disabled, they pass the caller's config
 * through.
 */
using FM.IceLink;
using FM.IceLink.Dmo;
using System;

namespace NORRIRA.iRTC.Shared.Audio.Context
{
    public interface IAecContextCreator
    {
        BaseAecContextWithAudioSource Create();
    }

    public class DmoWithFailoverAecContextCreator : IAecContextCreator
    {
        private readonly bool disableDmo;

        /// <summary>
        /// DMO support is checked once here, so Create never returns a DMO context on a system
        /// without it.
        /// </summary>
        public DmoWithFailoverAecContextCreator(bool disableDmo = false) =>
            this.disableDmo = disableDmo || !FM.IceLink.Dmo.AecProcessor.IsSupported();

        public BaseAecContextWithAudioSource Create()
        {
            BaseAecContextWithAudioSource aecContext;
            if (!disableDmo)
                aecContext = new DmoAecContext();
            else
                aecContext = new NAudioAecContext();
            return aecContext;
        }
    }

    public class NAudioAecContext : AudioProcessingAecContext
    {
        public override AudioSource CreateAudioSource(AudioConfig config, bool aecDisabled) => new FM.IceLink.NAudio.Source(aecDisabled ? config : new AudioConfig(
                16000,
                1));
    }

    public class DmoAecContext : BaseAecContextWithAudioSource
    {
        protected override AecPipe CreateProcessor()
        {
            // Checked again because this context can be built without going through the creator.
            if (!FM.IceLink.Dmo.AecProcessor.IsSupported())
                throw new NotSupportedException("DMO is not supported on this system.");
            return new FM.IceLink.Dmo.AecProcessor();
        }

        public override AudioSource CreateAudioSource(AudioConfig config, bool aecDisabled) => new FM.IceLink.Dmo.VoiceCaptureSource(aecDisabled ? config : new AudioConfig(
                16000,
                1), !aecDisabled);
    }
}
