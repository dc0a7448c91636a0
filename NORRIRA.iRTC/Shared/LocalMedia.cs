using FM.IceLink;
using FM.IceLink.NAudio;
using FM.IceLink.Wpf;
using FM.IceLink.Yuv;
using NORRIRA.iRTC.Shared.Audio.Context;
using System.Windows.Controls;

namespace NORRIRA.iRTC.Shared
{
    /// <summary>
    /// The local media.
    /// </summary>
    public abstract class LocalMedia : RtcLocalMedia<System.Windows.Controls.Image>
    {
        /// <summary>
        /// The local media constructor.
        /// </summary>
        /// <param name="disableAudio">A flag to disable audio.</param>
        /// <param name="disableVideo">A flag to disable video.</param>
        /// <param name="aecContext">A context for AEC.</param>
        public LocalMedia(bool disableAudio, bool disableVideo, AecContext aecContext) : base(disableAudio, disableVideo, aecContext)
        {

        }

        #region Creators

        /// <summary>
        /// The method for creating the audio recorder.
        /// </summary>
        /// <param name="inputFormat">The input format for audio.</param>
        protected override AudioSink CreateAudioRecorder(AudioFormat inputFormat) => new FM.IceLink.Matroska.AudioSink("audio.mkv");

        /// <summary>
        /// The method for creating an audio source.
        /// </summary>
        /// <param name="config">The audio config.</param>
        protected override AudioSource CreateAudioSource(AudioConfig config)
            => new FM.IceLink.NAudio.Source(AecDisabled ? config : new AudioConfig(
                16000,
                1));

        /// <summary>
        /// The method for creating an h264 encoder.
        /// </summary>
        protected override VideoEncoder CreateH264Encoder() => new FM.IceLink.OpenH264.Encoder();

        /// <summary>
        /// The method for creating an image converter.
        /// </summary>
        /// <param name="outputFormat">The output format for the image converter.</param>
        protected override VideoPipe CreateImageConverter(VideoFormat outputFormat)
            => new ImageConverter(
                outputFormat);

        /// <summary>
        /// The method for creating an opus encoder.
        /// </summary>
        /// <param name="config">The audio config.</param>
        protected override AudioEncoder CreateOpusEncoder(AudioConfig config) => new FM.IceLink.Opus.Encoder(
            config);

        /// <summary>
        /// The method for creating the video recorder.
        /// </summary>
        /// <param name="inputFormat">The input format for video.</param>
        protected override VideoSink CreateVideoRecorder(VideoFormat inputFormat) => new FM.IceLink.Matroska.VideoSink("video.mkv");

        /// <summary>
        /// The method for creating a VP8 encoder.
        /// </summary>
        protected override VideoEncoder CreateVp8Encoder() => new FM.IceLink.Vp8.Encoder();

        /// <summary>
        /// The method for creating a VP9 encoder
        /// </summary>
        protected override VideoEncoder CreateVp9Encoder() => null;

        #endregion
    }  
}
