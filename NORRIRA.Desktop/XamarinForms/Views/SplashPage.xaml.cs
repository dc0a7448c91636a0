using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORRIRA.Desktop.XamarinForms.Views
{
    /// <summary>
    /// Shown while the data is loaded and the call system starts.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
        }
    }
}
