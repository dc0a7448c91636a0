/*
 * Opens a WPF window whose bindings resolve against a new KiosksViewModel, which is set as
 * DataContext once the XAML has loaded.
 */
using System.Windows;
using NORRIRA.Desktop.XamarinForms.ViewModels;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Interaction logic for KiosksListWindow.xaml
    /// </summary>
    public partial class KiosksListWindow : Window
    {
        public KiosksListWindow()
        {
            InitializeComponent();
            DataContext = new KiosksViewModel();
        }
    }
}
