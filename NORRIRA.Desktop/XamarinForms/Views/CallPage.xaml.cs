using NORRIRA.Desktop.XamarinForms.Systems;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;
using Xamarin.Forms.Xaml;

namespace NORRIRA.Desktop.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallPage : ContentPage
    {
        /// <summary>
        /// BindingContext (CallViewModel) is created by the XAML. The call video is drawn in a WPF
        /// canvas hosted here; the call system holds it only weakly, this page keeps it alive.
        /// </summary>
        public CallPage()
        {
            InitializeComponent();

            var canvas = new System.Windows.Controls.Canvas();
            VideoView.Content = new NativeViewWrapper(canvas);
            CallSystem.Instance.SetCanvas(canvas);
        }
    }
}
