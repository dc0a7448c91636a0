// Stand-in for Xamarin.Forms.Platform.WPF's FormsApplicationPage, the WPF window that shows a
// Xamarin.Forms application. Plain: no renderer, so the application's pages are not drawn.
namespace Xamarin.Forms.Platform.WPF
{
    public class FormsApplicationPage : System.Windows.Window
    {
        public void LoadApplication(Application application)
        {
        }
    }
}
