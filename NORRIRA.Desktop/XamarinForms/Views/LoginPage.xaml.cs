using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORRIRA.Desktop.XamarinForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// BindingContext (LoginViewModel) is created by the XAML.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
