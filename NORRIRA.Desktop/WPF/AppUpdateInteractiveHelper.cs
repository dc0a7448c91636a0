/*
 * Handles the user-facing side of updating. SetupAsync schedules a check every
 * AppUpdateIntervalInMinutes through Dispatch.ExecuteOnInterval. Each check is moved to the UI
 * thread, and if AppUpdateHelper reports a newer version the user is asked before the installer is
 * downloaded and run. CheckForAppUpdatesManuallyAsync does the same on demand and also reports
 * when no update exists.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using Humanizer;
using Humanizer.Localisation;
using System.Windows;

namespace NORRIRA.Desktop.WPF
{
    public class AppUpdateInteractiveHelper
    {
        private static readonly string Caption;
        private static readonly int AppUpdateIntervalInMinutes;
        static AppUpdateInteractiveHelper()
        {
            // Caption for the message boxes: an assembly name such as A.B.C becomes "A B C".
            Caption = Assembly.GetExecutingAssembly().GetName().Name.Replace(".", " ");
            // A missing or non-numeric setting makes int.Parse throw here, which surfaces as a
            // TypeInitializationException on first use of the class.
            AppUpdateIntervalInMinutes = int.Parse(ConfigurationManager.AppSettings["AppUpdateIntervalInMinutes"]);
        }

        public static void SetupAsync(bool checkOnStartup)
        {
            Action<Dispatch.DispatchIntervalProgressEventArgs> intervalAction = e => RunCheckForAppUpdatesAutomaticallyOnUiThread();
            // Dispatch polls every 100 ms and fires once a full interval has passed, so the first
            // automatic check comes one interval after setup; App passes checkOnStartup false, so
            // there is no earlier check.
            Dispatch.ExecuteOnInterval(intervalAction, TimeSpan.FromMinutes(AppUpdateIntervalInMinutes));

            if (checkOnStartup)
            {
                RunCheckForAppUpdatesAutomaticallyOnUiThread();
            }
        }
        private static void RunCheckForAppUpdatesAutomaticallyOnUiThread()
        {
            // The async lambda becomes an async void Action, so an exception from the check is
            // raised on the dispatcher and reaches App's DispatcherUnhandledException handler.
            Dispatch.ExecuteOnUIThread(async () => await CheckForAppUpdatesAutomaticallyAsync());
        }

        private static async Task CheckForAppUpdatesAutomaticallyAsync()
        {
            //Check our version to the remote version, if we're outdated then go ahead and download the latest
            var isUpdateAvailable = await AppUpdateHelper.CheckIsAppUpdateAvailableAsync();
            if (isUpdateAvailable)
            {

                // Names the retry delay in the prompt, e.g. 60 minutes as "1 hour", using no unit
                // larger than weeks.
                var humanReadableTimeSpan = TimeSpan.FromMinutes(AppUpdateIntervalInMinutes)
                    .Humanize(maxUnit: TimeUnit.Week);
                var result = MessageBox.Show($"There is a new update for the software.  It is recommended that you update now to ensure the app works properly.  Would you like to proceed?  (If you click No we'll try again in another {humanReadableTimeSpan}.", Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

                //If the user agrees to the update, go ahead and download the file into the temporary directory, then run it from there
                if (result == MessageBoxResult.Yes)
                {
                    await DownloadUpdaterAndInstallAsync();
                }
            }
        }

        public static async Task CheckForAppUpdatesManuallyAsync()
        {
            var isUpdateAvailable = await AppUpdateHelper.CheckIsAppUpdateAvailableAsync();

            if (isUpdateAvailable)
            {
                var result = MessageBox.Show("An update was found.  Click OK now to exit the app and begin the update process.", Caption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

                if (result == MessageBoxResult.OK)
                {
                    await DownloadUpdaterAndInstallAsync();
                }
            }
            else
            {
                MessageBox.Show("You're currently running the latest version of the software.", Caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        public static async Task DownloadUpdaterAndInstallAsync()
        {
            try
            {
                // Only FileNotFoundException is caught; other download or start-up failures
                // propagate to the caller.
                var fileName = await AppUpdateHelper.DownloadUpdatesAsync().ConfigureAwait(false);
                AppUpdateHelper.RunUpdater(fileName);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                MessageBox.Show(ex.Message, Caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }


    }
}
