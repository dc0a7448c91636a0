/*
 * Hosts the Xamarin.Forms application inside the main WPF window and reacts to its messages. The
 * constructor loads the Forms app and treats the launch as a reload when the "restart" appSetting
 * is "true", then clears that flag and IsRestarting. Messages from the Forms app show, hide or
 * restart the window and start or stop the ringing and buzzer sounds, each handled on the UI
 * thread. Closing while logged in only hides the window and ends any call, while the tray menu
 * handles quitting, sign-out, updates and secondary windows.
 */
using Microsoft.HockeyApp;
using NORRIRA.Desktop.XamarinForms;
using NORRIRA.Desktop.XamarinForms.Systems;
using System;
using System.Media;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;
using Application = System.Windows.Application;
using Rect = System.Windows.Rect;

namespace NORRIRA.Desktop.WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : FormsApplicationPage
    {
        /// <summary>
        /// Both sounds load from WAV resources packed into the assembly.
        /// </summary>
        private SoundPlayer ringingSound;
        private SoundPlayer buzzerSound;

        /// <summary>
        /// Set in the constructor, so it refers to the most recently constructed window.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Guards MenuQuit_Click against running twice, for example when sign-out calls it and the
        /// tray item is also clicked.
        /// </summary>
        private bool isQuit = false;
        public MainWindow()
        {
            InitializeComponent();
            Instance = this;

            // Forms must be initialised before LoadApplication creates the Forms app.
            Xamarin.Forms.Forms.Init();

            Title = "NORRIRA myKey";

            // App.Restart sets this to "true" just before relaunching; a missing key gives null
            // and counts as a normal start.
            var isReloaded = App.GetSetting("restart") == "true";

            LoadApplication(new NORRIRA.Desktop.XamarinForms.App(isReloaded));

            if (isReloaded)
            {
                Height = 800;
                MoveToCorner();
            }

            // Cleared right after reading, so only the launch directly after Restart counts as a
            // reload and the single-instance check applies again on the next start.
            App.SetSetting("restart", "false");
            Properties.Settings.Default.IsRestarting = false;
            Properties.Settings.Default.Save();

            var soundPath = "pack://application:,,,/Resources/ring.wav";
            ringingSound = new SoundPlayer(soundPath);
            soundPath = "pack://application:,,,/Resources/buzzer.wav";
            buzzerSound = new SoundPlayer(soundPath);

            // Listens only to messages from the current Forms App instance; each handler switches
            // to the UI thread because window properties can only be changed there.
            MessagingCenter.Subscribe<NORRIRA.Desktop.XamarinForms.App>(NORRIRA.Desktop.XamarinForms.App.Instance, "ShowWindow", s =>
            {
                NORRIRA.Desktop.XamarinForms.App.RunOnUIThread(() =>
                {
                    Height = 800;
                    MoveToCorner();
                });
            });

            MessagingCenter.Subscribe<NORRIRA.Desktop.XamarinForms.App>(NORRIRA.Desktop.XamarinForms.App.Instance, "HideWindow", s =>
            {
                NORRIRA.Desktop.XamarinForms.App.RunOnUIThread(() =>
                {
                    StopRinging();
                    Hide();
                    Topmost = false;
                });
            });

            MessagingCenter.Subscribe<NORRIRA.Desktop.XamarinForms.App>(NORRIRA.Desktop.XamarinForms.App.Instance, "RestartWindow", s =>
            {
                NORRIRA.Desktop.XamarinForms.App.RunOnUIThread(() =>
                {
                    App.Restart();
                });
            });

            MessagingCenter.Subscribe<NORRIRA.Desktop.XamarinForms.App>(NORRIRA.Desktop.XamarinForms.App.Instance, "StartRinging", s =>
            {
                NORRIRA.Desktop.XamarinForms.App.RunOnUIThread(() =>
                {
                    StartRinging();
                    // Kept on top while ringing so the incoming call shows above other windows.
                    Topmost = true;
                });
            });

            MessagingCenter.Subscribe<NORRIRA.Desktop.XamarinForms.App>(NORRIRA.Desktop.XamarinForms.App.Instance, "StopRinging", s =>
            {
                NORRIRA.Desktop.XamarinForms.App.RunOnUIThread(() =>
                {
                    StopRinging();
                    Topmost = false;
                });
            });

            MessagingCenter.Subscribe<NORRIRA.Desktop.XamarinForms.App>(NORRIRA.Desktop.XamarinForms.App.Instance, "OpenDoor", s =>
            {
                NORRIRA.Desktop.XamarinForms.App.RunOnUIThread(() =>
                {
                    buzzerSound.Play();
                });
            });
        }

        private void StartRinging()
        {
            // Loops until StopRinging, which also stops the buzzer.
            ringingSound.PlayLooping();
        }

        private void StopRinging()
        {
            buzzerSound.Stop();
            ringingSound.Stop();
        }

        private void FormsApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            StopRinging();
            Topmost = false;

            if (NorriraApiSystem.Instance.IsLoggedIn)
            {
                // While logged in, closing is cancelled: an incoming call is declined or an active
                // call ended, and the window only hides, leaving the app in the tray.
                e.Cancel = true;
                if (CallSystem.Instance.State == NORRIRA.iRTC.Core.Enum.CallState.IncomingCall) CallSystem.Instance.DeclineCall();
                if (CallSystem.Instance.IsInCall) CallSystem.Instance.EndCall();

                Hide();
            }

            base.OnClosing(e);
        }

        public void MoveToCorner()
        {
            Show();
            Focus();
            Rect r = SystemParameters.WorkArea;

            // WorkArea excludes the taskbar; e.g. a 1920×1040 work area and a 400 by 800 window
            // give Left 1520 and Top 240, the bottom-right corner.
            Left = r.Right - Width;
            Top = r.Bottom - Height;
            Topmost = true;
        }

        /*************************
         * Windows Tray Menu
         *************************/

        // Quit - terminate this app
        private void MenuQuit_Click(object sender, RoutedEventArgs e)
        {
            if (isQuit)
                return;
            isQuit = true;

            try
            {
                // The tray icon is collapsed first so it disappears before shutdown.
                myNotifyIcon.Visibility = Visibility.Collapsed;

                Application current = Application.Current;

                //Hide all open windows
                foreach (Window w in current.Windows)
                    w.Hide();

            }
            catch (Exception ex)
            {
                LogHelper.Error($"Error while quitting: {ex}");
            }
            finally
            {
                // In finally, so the app shuts down even if hiding a window fails.
                App.Current.Shutdown();
            }
        }

        private async void MenuSignOut_Click(object sender, RoutedEventArgs e)
        {
            // The device is unregistered and the local cache deleted before quitting.
            await NorriraApiSystem.Instance.UnregisterDeviceAsync();
            NorriraApiSystem.Instance.DeleteCache();

            // Now kill the app.
            MenuQuit_Click(sender, e);
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow().Show();
        }

        private void MenuSettings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow().Show();
        }

        private void MenuKeyComs_Click(object sender, RoutedEventArgs e)
        {
            new KiosksListWindow().Show();
        }

        private async void MenuUpdate_Click(object sender, RoutedEventArgs e)
        {
            await AppUpdateInteractiveHelper.CheckForAppUpdatesManuallyAsync().ConfigureAwait(false);
        }
    }
}
