/*
 * Capture format of width, height and frame rate, all set through the constructor without range
 * checks, so zero or negative values are stored as given.
 */
namespace NORRIRA.iRTC.Core.Models
{
    public class VideoCaptureSettings
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int FrameRate { get; set; }

        public VideoCaptureSettings(int width, int height, int frameRate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }
    }
}
