// Stand-in for Xamarin.Forms.Platform.WPF's NativeViewWrapper, a Xamarin.Forms view that hosts a
// WPF element. Plain: the element is held, not drawn.
using System.Windows;

namespace Xamarin.Forms.Platform.WPF
{
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(FrameworkElement nativeElement)
        {
        }
    }
}
