/*
 * Starts the WPF application: the constructor configures crash reporting, logging and global
 * exception handlers, refuses to run a second copy, and launches the periodic update check on a
 * background task. Restart relaunches the executable through a delayed hidden shell. It leaves two
 * flags behind: the IsRestarting user setting, which lets the new process skip the single-instance
 * check, and an appSettings "restart" entry, which MainWindow reads and then resets. GetSetting
 * and SetSetting read and write appSettings in the executable's configuration file.
 */
using Microsoft.HockeyApp;
using NORRIRA.Desktop.XamarinForms;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const string appGuid = "e7315343-7d3a-44e4-9559-f41c0034ae9f";
        private const string HockeyAppIdentifier = "YOUR_HOCKEYAPP_APP_ID";
        private Mutex _appRunningMutex;

        public App()
        {
            SetupHockeyApp();
            SetupLogging();
            SetupExceptionHandling();
            EnsureSingleInstanceOfApp();
            SetupAppUpdater();
        }

        private void SetupAppUpdater()
        {
            Task.Run(() => AppUpdateInteractiveHelper.SetupAsync(false));
        }

        private void SetupExceptionHandling()
        {
            ExceptionHelper.Setup(this);
        }

        private void SetupLogging()
        {
            ILogSanitizer sanitizer = new StandardLogSanitizer();
            LogHelper.SetUp(sanitizer);
            LogHelper.Info("Starting up...");
        }

        private void EnsureSingleInstanceOfApp()
        {
            // Named mutex shared across processes; WaitOne(0) below tries to own it without
            // waiting and returns false when another running copy already holds it, a check that
            // is skipped while the restart flag is set.
            _appRunningMutex = new Mutex(false, appGuid);

            //Allow a second instance only while the app is restarting itself
            if (!global::NORRIRA.Desktop.WPF.Properties.Settings.Default.IsRestarting && !_appRunningMutex.WaitOne(0, false))
            {
                MessageBox.Show("NORRIRA Desktop App is already running.");
                Application.Current.Shutdown();
            }
        }

        public static void Restart()
        {
            global::NORRIRA.Desktop.WPF.Properties.Settings.Default.IsRestarting = true;
            global::NORRIRA.Desktop.WPF.Properties.Settings.Default.Save();

            //Wait a few seconds in a hidden shell, then start this executable again
            var startInfo = new ProcessStartInfo();
            // cmd /C runs choice, which waits 3 seconds and then takes its default Y, and only
            // then does START open the entry assembly's file, giving this process time to exit
            // first.
            startInfo.Arguments = $"/C choice /C Y /N /D Y /T 3 & START \"\" \"{Assembly.GetEntryAssembly().Location}\"";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            startInfo.FileName = "cmd.exe";

            SetSetting("restart", "true");

            Process.Start(startInfo);
            // Kill ends the process at once, without going through WPF's normal shutdown.
            Process.GetCurrentProcess().Kill();
        }

        public static string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static void SetSetting(string key, string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (configuration.AppSettings.Settings[key] == null)
                configuration.AppSettings.Settings.Add(key, value);
            else
                configuration.AppSettings.Settings[key].Value = value;

            configuration.Save(ConfigurationSaveMode.Full, true);
            // Without the refresh, ConfigurationManager keeps its cached appSettings and
            // GetSetting would still return the old value.
            ConfigurationManager.RefreshSection("appSettings");
        }

        private void SetupHockeyApp()
        {
            HockeyClient.Current.Configure(HockeyAppIdentifier);
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            await HockeyClient.Current.SendCrashesAsync(false);
        }
    }
}
