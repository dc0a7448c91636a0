// Stand-in for the IceLink device extensions (FM.IceLink.NAudio, FM.IceLink.AForge, FM.IceLink.Dmo),
// which no registry serves: audio and camera sources and sinks that open no device. DMO is reported
// unsupported.
namespace FM.IceLink.NAudio
{
    public class Source : AudioSource
    {
        public Source(AudioConfig config)
        {
        }
    }

    public class Sink : AudioSink
    {
        public Sink(AudioConfig config)
        {
        }
    }
}

namespace FM.IceLink.AForge
{
    public class CameraSource : VideoSource
    {
        public CameraSource(VideoConfig config)
        {
        }
    }
}

namespace FM.IceLink.Dmo
{
    public class VoiceCaptureSource : AudioSource
    {
        public VoiceCaptureSource(AudioConfig config, bool aecEnabled)
        {
        }
    }

    public class AecProcessor : AecPipe
    {
        public static bool IsSupported() => false;
    }
}
