/*
 * Main page commands: one opens the call page, and the other deletes NorriraApiSystem's cache
 * before returning to the first page.
 */
using NORRIRA.Desktop.XamarinForms.Systems;
using Xamarin.Forms;

namespace NORRIRA.Desktop.XamarinForms.ViewModels
{
    public class MainViewModel : BindableModel
    {
        public Command ShowCallPageCommand
            => new Command(() =>
            {
                App.Instance.ShowCallPage();
            });

        public Command DeleteAllDataCommand
            => new Command(() =>
            {
                NorriraApiSystem.Instance.DeleteCache();
                App.Instance.ShowFirstPage();
            });
    }
}
