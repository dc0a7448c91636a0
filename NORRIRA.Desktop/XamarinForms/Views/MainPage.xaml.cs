/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORRIRA.Desktop.XamarinForms.ViewModels;

namespace NORRIRA.Desktop.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Builds the XAML-declared elements, so they exist only after this call.
            InitializeComponent();
        }
    }
}
