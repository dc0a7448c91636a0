// Stand-in for the IceLink codec, recording and processing extensions (FM.IceLink.Yuv, Matroska,
// Pcma, Pcmu, OpenH264, Opus, Vp8, AudioProcessing), which no registry serves: they encode, decode,
// convert and write nothing.
namespace FM.IceLink.Yuv
{
    public class ImageConverter : VideoPipe
    {
        public ImageConverter(VideoFormat outputFormat)
        {
        }
    }
}

namespace FM.IceLink.Matroska
{
    public class AudioSink : FM.IceLink.AudioSink
    {
        public AudioSink(string path)
        {
        }
    }

    public class VideoSink : FM.IceLink.VideoSink
    {
        public VideoSink(string path)
        {
        }
    }
}

namespace FM.IceLink.Pcma
{
    public class Decoder : AudioDecoder
    {
        public Decoder(AudioConfig config)
        {
        }
    }
}

namespace FM.IceLink.Pcmu
{
    public class Decoder : AudioDecoder
    {
        public Decoder(AudioConfig config)
        {
        }
    }
}

namespace FM.IceLink.OpenH264
{
    public class Encoder : VideoEncoder
    {
    }

    public class Decoder : VideoDecoder
    {
    }

    public static class Utility
    {
        /// <summary>
        /// Downloads nothing: resolves at once.
        /// </summary>
        public static Future<object> DownloadOpenH264() => PromiseBase<object>.ResolveNow<object>(null);
    }
}

namespace FM.IceLink.Opus
{
    public class Encoder : AudioEncoder
    {
        public Encoder(AudioConfig config)
        {
        }
    }

    public class Decoder : AudioDecoder
    {
        public Decoder(AudioConfig config)
        {
        }
    }
}

namespace FM.IceLink.Vp8
{
    public class Encoder : VideoEncoder
    {
    }

    public class Decoder : VideoDecoder
    {
    }
}

namespace FM.IceLink.AudioProcessing
{
    public class AecProcessor : AecPipe
    {
        public AecProcessor(AudioConfig config, int tailLength)
        {
        }
    }
}
