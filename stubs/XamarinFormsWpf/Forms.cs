// Stand-in for Xamarin.Forms.Platform.WPF's Forms.Init, which sets Xamarin.Forms up for WPF.
// Plain: nothing is set up.
namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
        }
    }
}
