// Stand-in for the IceLink media engine (FM.IceLink), which no registry serves: the media, track,
// source, sink and codec bases that the conferencing library derives from. It does no media: sources
// offer no inputs, and local media never starts, for want of a valid licence.
using System;

namespace FM.IceLink
{
    public delegate void Action1<T>(T p);

    public class AudioConfig
    {
        /// <summary>
        /// Both arguments are dropped here, while the IceLink AudioConfig keeps them as its clock
        /// rate and channel count.
        /// </summary>
        public AudioConfig(int clockRate, int channelCount)
        {
        }
    }

    public class VideoConfig
    {
        public VideoConfig(int width, int height, double frameRate)
        {
        }
    }

    public abstract class MediaFormat<T>
    {
        public string Name { get; protected set; }
    }

    public class AudioFormat : MediaFormat<AudioFormat>
    {
    }

    public class VideoFormat : MediaFormat<VideoFormat>
    {
    }

    public class SourceInput
    {
        public string Name { get; set; }
    }

    public abstract class AudioSource
    {
        /// <summary>
        /// No device is found here: resolves with no inputs.
        /// </summary>
        public Future<SourceInput[]> GetInputs() => PromiseBase<SourceInput[]>.ResolveNow(new SourceInput[0]);

        /// <summary>
        /// The input is ignored in this stub, while IceLink switches the source to it.
        /// </summary>
        public void ChangeInput(SourceInput input)
        {
        }
    }

    public abstract class VideoSource
    {
        /// <summary>
        /// No device is found here: resolves with no inputs.
        /// </summary>
        public Future<SourceInput[]> GetInputs() => PromiseBase<SourceInput[]>.ResolveNow(new SourceInput[0]);

        public void ChangeInput(SourceInput input)
        {
        }
    }

    public abstract class AudioSink
    {
    }

    public abstract class VideoSink
    {
    }

    public abstract class AudioEncoder
    {
    }

    public abstract class AudioDecoder
    {
    }

    public abstract class VideoEncoder
    {
    }

    public abstract class VideoDecoder
    {
    }

    public abstract class VideoPipe
    {
    }

    public abstract class AecPipe
    {
    }

    public class VideoFrame
    {
    }

    public abstract class AecContext
    {
        protected abstract AecPipe CreateProcessor();

        protected abstract AudioSink CreateOutputMixerSink(AudioConfig config);

        public void Destroy()
        {
        }
    }

    public abstract class ViewSink<TView>
    {
        public TView View { get; protected set; }
    }

    public enum LayoutScale
    {
        Contain
    }

    public class AudioTrack
    {
        internal AudioTrack(AudioSource source)
        {
            Source = source;
        }

        public AudioSource Source { get; }
        public object[] Outputs { get; } = new object[0];
        public object[] Inputs { get; } = new object[0];
    }

    public class VideoTrack
    {
        internal VideoTrack(VideoSource source)
        {
            Source = source;
        }

        public VideoSource Source { get; }
        public object[] Outputs { get; } = new object[0];
        public object[] Inputs { get; } = new object[0];
    }

    public abstract class LocalMedia
    {
        public AudioTrack AudioTrack { get; protected set; }
        public VideoTrack VideoTrack { get; protected set; }
        public bool VideoMuted { get; set; }

        /// <summary>
        /// Always rejects: the stand-in holds no valid licence, so no key lets local media start.
        /// </summary>
        public Future<LocalMedia> Start()
        {
            var promise = new Promise<LocalMedia>();
            promise.Reject(new Exception(License.Key == null
                ? "Cannot start local media: no IceLink licence key is set."
                : "Cannot start local media: the IceLink licence key is not valid."));
            return promise;
        }

        /// <summary>
        /// Resolves at once without stopping any source, unlike IceLink, which stops the local
        /// tracks first.
        /// </summary>
        public Future<LocalMedia> Stop() => PromiseBase<LocalMedia>.ResolveNow(this);

        public void Destroy()
        {
        }

        /// <summary>
        /// Does nothing in this stub, while in IceLink it starts or stops recording the local
        /// audio.
        /// </summary>
        public void ToggleAudioRecording()
        {
        }

        public void ToggleVideoRecording()
        {
        }
    }

    public abstract class RemoteMedia
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public AudioTrack AudioTrack { get; protected set; }
        public VideoTrack VideoTrack { get; protected set; }
        public bool VideoMuted { get; set; }

        public void Destroy()
        {
        }
    }

    public abstract class RtcLocalMedia<TView> : LocalMedia
    {
        /// <summary>
        /// disableAudio and disableVideo are ignored, so Initialize still builds both tracks, where
        /// IceLink leaves a disabled one out.
        /// </summary>
        protected RtcLocalMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
        {
            AecDisabled = aecContext == null;
        }

        public bool AecDisabled { get; }
        public TView View { get; private set; }

        /// <summary>
        /// Builds the tracks' sources and the view from the creators; the other creators are never
        /// called.
        /// </summary>
        protected void Initialize()
        {
            AudioTrack = new AudioTrack(CreateAudioSource(new AudioConfig(48000, 2)));
            VideoTrack = new VideoTrack(CreateVideoSource());
            View = CreateViewSink().View;
        }

        protected abstract AudioSink CreateAudioRecorder(AudioFormat inputFormat);
        protected abstract AudioSource CreateAudioSource(AudioConfig config);
        protected abstract VideoEncoder CreateH264Encoder();
        protected abstract VideoPipe CreateImageConverter(VideoFormat outputFormat);
        protected abstract AudioEncoder CreateOpusEncoder(AudioConfig config);
        protected abstract VideoSink CreateVideoRecorder(VideoFormat inputFormat);
        protected abstract VideoEncoder CreateVp8Encoder();
        protected abstract VideoEncoder CreateVp9Encoder();
        protected abstract VideoSource CreateVideoSource();
        protected abstract ViewSink<TView> CreateViewSink();
    }

    public abstract class RtcRemoteMedia<TView> : RemoteMedia
    {
        protected RtcRemoteMedia(bool disableAudio, bool disableVideo, AecContext aecContext = null)
        {
        }

        public TView View { get; private set; }

        /// <summary>
        /// Builds empty tracks and the view from its creator; the other creators are never called.
        /// </summary>
        protected void Initialize()
        {
            AudioTrack = new AudioTrack(null);
            VideoTrack = new VideoTrack(null);
            View = CreateViewSink().View;
        }

        protected abstract AudioSink CreateAudioRecorder(AudioFormat inputFormat);
        protected abstract AudioSink CreateAudioSink(AudioConfig config);
        protected abstract AudioDecoder CreatePcmaDecoder(AudioConfig config);
        protected abstract AudioDecoder CreatePcmuDecoder(AudioConfig config);
        protected abstract VideoDecoder CreateH264Decoder();
        protected abstract VideoPipe CreateImageConverter(VideoFormat outputFormat);
        protected abstract AudioDecoder CreateOpusDecoder(AudioConfig config);
        protected abstract VideoSink CreateVideoRecorder(VideoFormat inputFormat);
        protected abstract VideoDecoder CreateVp8Decoder();
        protected abstract VideoDecoder CreateVp9Decoder();
        protected abstract ViewSink<TView> CreateViewSink();
    }
}
