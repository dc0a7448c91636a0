/*
 * Shows the about window and, once the XAML components exist, puts the shared version name into
 * its version label.
 */
using System.Windows;
using NORRIRA.Desktop.XamarinForms;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            lblCurrentVersion.Content = "Version: " + Vars.VersionName;
        }
    }
}
