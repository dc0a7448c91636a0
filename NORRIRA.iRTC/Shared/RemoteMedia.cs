using FM.IceLink;
using FM.IceLink.NAudio;
using FM.IceLink.Wpf;
using FM.IceLink.Yuv;
using ImageSink = FM.IceLink.Wpf.ImageSink;
using System;
using System.Windows.Controls;

namespace NORRIRA.iRTC.Shared
{
    /// <summary>
    /// The remote media.
    /// </summary>
    public abstract class RemoteMedia : RtcRemoteMedia<System.Windows.Controls.Image>
    {
        /// <summary>
        /// The remote media constructor.
        /// </summary>
        /// <param name="disableAudio">The flag to disable audio.</param>
        /// <param name="disableVideo">The flag to disable video.</param>
        /// <param name="aecContext">The aec context.</param>
        public RemoteMedia(bool disableAudio, bool disableVideo, AecContext aecContext) : base(disableAudio, disableVideo, aecContext)
        {
            // Both constructors call Initialize, so any subclass fields read by the creator
            // overrides must be set before this base constructor runs.
            Initialize();
        }

        /// <summary>
        /// The remote media constructor.
        /// </summary>
        /// <param name="disableAudio">The flag to disable audio.</param>
        /// <param name="disableVideo">The flag to disable video.</param>
        public RemoteMedia(bool disableAudio, bool disableVideo) : base(disableAudio, disableVideo)
        {
            Initialize();
        }

        #region Creators

        /// <summary>
        /// Creates an audio recorder.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        protected override AudioSink CreateAudioRecorder(AudioFormat inputFormat)
            => new FM.IceLink.Matroska.AudioSink($"{Id}-remote-audio-{inputFormat.Name.ToLower()}.mkv");

        /// <summary>
        /// Creates an audio sink.
        /// </summary>
        /// <param name="config">The audio configuration.</param>
        protected override AudioSink CreateAudioSink(AudioConfig config) => new FM.IceLink.NAudio.Sink(
            config);

        /// <summary>
        /// Creates a PCMA decoder.
        /// </summary>
        /// <param name="config">The audio configuration.</param>
        protected override AudioDecoder CreatePcmaDecoder(AudioConfig config) => new FM.IceLink.Pcma.Decoder(
            config);

        /// <summary>
        /// Creates a PCMU decoder.
        /// </summary>
        /// <param name="config">The audio configuration.</param>
        protected override AudioDecoder CreatePcmuDecoder(AudioConfig config) => new FM.IceLink.Pcmu.Decoder(
            config);

        /// <summary>
        /// Creates a H264 decoder.
        /// </summary>
        protected override VideoDecoder CreateH264Decoder() => new FM.IceLink.OpenH264.Decoder();

        /// <summary>
        /// Creates an image converter.
        /// </summary>
        /// <param name="outputFormat">The output format.</param>
        protected override VideoPipe CreateImageConverter(VideoFormat outputFormat)
            => new ImageConverter(
                outputFormat);

        /// <summary>
        /// Creates an opus decoder.
        /// </summary>
        /// <param name="config">The audio configuration.</param>
        protected override AudioDecoder CreateOpusDecoder(AudioConfig config) => new FM.IceLink.Opus.Decoder(
            config);

        /// <summary>
        /// Create a video recorder.
        /// </summary>
        /// <param name="inputFormat">The input format.</param>
        protected override VideoSink CreateVideoRecorder(VideoFormat inputFormat)
            => new FM.IceLink.Matroska.VideoSink(
                $"{Id}-remote-video-{inputFormat.Name.ToLower()}.mkv");

        /// <summary>
        /// Creates a VP8 decoder.
        /// </summary>
        protected override VideoDecoder CreateVp8Decoder() => new FM.IceLink.Vp8.Decoder();

        /// <summary>
        /// Creates a VP9 decoder.
        /// </summary>
        protected override VideoDecoder CreateVp9Decoder() => null;

        #endregion
    }

    /// <summary>
    /// The wpf remote media class.
    /// </summary>
    public class WpfRemoteMedia : RemoteMedia
    {
        /// <summary>
        /// Passes the AEC context through so remote audio can feed echo cancellation.
        /// </summary>
        public WpfRemoteMedia(
            bool disableAudio,
            bool disableVideo,
            AecContext aecContext) : base(disableAudio, disableVideo, aecContext)
        {
        }

        /// <summary>
        /// Builds remote media with no AEC context, leaving echo cancellation without this stream's
        /// audio.
        /// </summary>
        public WpfRemoteMedia(bool disableAudio, bool disableVideo) : base(disableAudio, disableVideo)
        {
        }

        /// <summary>
        /// Create a view sink.
        /// </summary>
        protected override ViewSink<System.Windows.Controls.Image> CreateViewSink()
        {
            // Remote video is scaled to fit inside the view with its aspect ratio kept, and is not
            // mirrored, unlike the local preview.
            var imageSink = new ImageSink();
            imageSink.ViewScale = LayoutScale.Contain;
            return imageSink;
        }
    }
}
