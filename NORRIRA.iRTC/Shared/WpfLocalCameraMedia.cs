/*
 * Builds local camera media for WPF. Video comes from a replaceable source factory that defaults
 * to an AForge camera, and audio capture is left to the AEC context so that capture and echo
 * cancellation match. The preview is mirrored and fitted inside its view.
 */
using FM.IceLink;
using FM.IceLink.Wpf;
using NORRIRA.iRTC.Shared.Audio.Context;
using System;
using System.Windows.Controls;
using CameraSource = FM.IceLink.AForge.CameraSource;

namespace NORRIRA.iRTC.Shared
{
    /// <summary>
    /// The <see cref="WpfLocalCameraMedia"/> class.
    /// </summary>
    public class WpfLocalCameraMedia : LocalMedia
    {
        private VideoConfig _videoConfig;
        private readonly BaseAecContextWithAudioSource aecContext;
        private Func<VideoConfig, VideoSource> _videoSourceFactory;

        public WpfLocalCameraMedia(
            BaseAecContextWithAudioSource aecContext,
            VideoConfig videoConfig,
            Func<VideoConfig, VideoSource> videoSourceFactory = null) : base(false, false, aecContext)
        {
            this.aecContext = aecContext;
            _videoConfig = videoConfig;
            _videoSourceFactory = videoSourceFactory ?? (conf => new CameraSource(conf));
            // Initialize runs only after the fields are set, since it may call the Create
            // overrides that read them.
            Initialize();
        }

        protected override VideoSource CreateVideoSource() => _videoSourceFactory.Invoke(_videoConfig);

        protected override ViewSink<System.Windows.Controls.Image> CreateViewSink()
        {
            var imageSink = new ImageSink();
            imageSink.ViewScale = LayoutScale.Contain;
            imageSink.ViewMirror = true;
            return imageSink;
        }

        /// <summary>
        /// AecDisabled is passed so the context can keep the requested config when AEC is off.
        /// </summary>
        protected override AudioSource CreateAudioSource(AudioConfig config)
            => aecContext.CreateAudioSource(config, AecDisabled);
    }
}
