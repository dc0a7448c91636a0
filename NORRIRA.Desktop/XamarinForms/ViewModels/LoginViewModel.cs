/*
 * Backs the login page. The constructor builds the user name label from the EnvironmentString app
 * setting, and LoginCommand calls NorriraApiSystem.LoginAsync, then opens the splash page on
 * success or shows an alert on failure.
 */
using System;
using NORRIRA.Desktop.XamarinForms.Systems;
using System.Configuration;
using Xamarin.Forms;

namespace NORRIRA.Desktop.XamarinForms.ViewModels
{
    public class LoginViewModel : BindableModel
    {
        public string UserNameLabel { get; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Token { get; set; } = "No Token";

        public string Status { get; set; } = "Ready";

        public LoginViewModel()
        {
            var env = ConfigurationManager.AppSettings["EnvironmentString"];
            
            var labeltxt = "Email / Username:";

            // Any environment other than prod, in any letter case, is appended to the label:
            // staging gives Email / Username: (staging).
            if (!env.Equals("prod", StringComparison.InvariantCultureIgnoreCase))
            {
                labeltxt += " (" + env + ")";
            }

            UserNameLabel = labeltxt;
        }

        public Command LoginCommand
            => new Command(async () =>
            {
                // IsBusy blocks a second login while one is still pending.
                if (IsBusy) return;
                IsBusy = true;

                var isAuth = false;
                try
                {
                    isAuth = await NorriraApiSystem.Instance.LoginAsync(Username, Password);
                }
                catch(Exception exc)
                {
                    // An exception is logged and treated as a failed login, so the user sees the
                    // same credentials alert.
                    LogHelper.Error(exc);
                }

                IsBusy = false;
                
                if (!isAuth)
                {
                    App.Instance.DisplayAlert("Error", "Could not log in. Please check your credentials.", "OK");
                    return;
                }

                UpdateProperties(false);
                App.Instance.ShowSplashPage();
            });

        public Command ForgotPasswordCommand
            => new Command(() =>
            {
            });

        public Command SignUpCommand
            => new Command(() =>
            {
            });
    }
}
