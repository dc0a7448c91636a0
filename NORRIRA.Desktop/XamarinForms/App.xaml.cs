using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NORRIRA.Desktop.XamarinForms.Systems;
using NORRIRA.Desktop.XamarinForms.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using MessageBox = System.Windows.MessageBox;

namespace NORRIRA.Desktop.XamarinForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static App Instance { get; private set; }

        public static void RunOnUIThread(Action action)
        {
            // Calls queued here run later on the main thread, not before this method returns.
            Device.BeginInvokeOnMainThread(action);
        }

        public bool IsRestart = false;
        public App(bool restart)
        {
            // Set before anything else runs so that code called from the constructor can already
            // reach App.Instance.
            Instance = this;

            IsRestart = restart;

            InitializeComponent();

            InitializeSystems();

            // Check if we need to log in...
            ShowFirstPage();
        }

        #region Initialization

        public void InitializeSystems()
        {
            string configFile = "config.json";
            // If the file is missing or can't be parsed, the defaults from Vars.Config stay in
            // effect. Relative to the working directory.
            if (File.Exists(configFile))
            {
                try
                {
                    var data = File.ReadAllText(configFile);
                    var config = JsonConvert.DeserializeObject<Config>(data);

                    Vars.Config = config;
                }
                catch (Exception ex)
                {
                    // Shows the error and keeps starting with default settings.
                    DisplayAlert("Error Loading Config File", ex.ToString(), "OK");
                }
            }

            // Need to initialize the api client before we can log in.
            NorriraApiSystem.Instance.Initialize();
        }

        /// <summary>
        /// async void: the constructor does not wait for this, so a failure here can't be caught by
        /// the caller.
        /// </summary>
        public async void ShowFirstPage()
        {
            // On restart the window is hidden first, so login runs in the background.
            if(IsRestart) MessagingCenter.Instance.Send(this, "HideWindow");

            if (await DoLogin())
                ShowSplashPage(); // Start up and show splash page
            else
                ShowLoginPage(); // Show login page... (but log in first)
        }

        private async Task<bool> DoLogin()
        {
            return await NorriraApiSystem.Instance.AuthenticateAsync();
        }

        public void ShowLoginPage()
        {
            MainPage = new LoginPage();
        }

        public async void ShowSplashPage()
        {
            MainPage = new SplashPage();

            try
            {
                // Get data from the API and save it to the cache.
                await DataFactory.InitializeInstanceAsync();

                // Kiosks are loaded after the data cache is initialised; either one failing drops
                // into the cleanup below, and the call page is not shown.
                await NorriraApiSystem.Instance.GetBuildingKiosksAsync();

                RunOnUIThread(() =>
                {
                    // Call setup is queued on the UI thread, so it can run after ShowCallPage has
                    // already swapped the page.
                    CallSystem.Instance.Initialize();
                });
            }
            catch (Exception ex)
            {
                // Log Exception
                LogHelper.Error(ex);

                RunOnUIThread(() =>
                {
                    // Show message about it... and clean up the cache...
                    MessageBox.Show("Error initializing DataFactory. Cleaning up cache. Please restart the app.");

                    // The cache is deleted before shutdown so that the next start fetches fresh
                    // data.
                    NorriraApiSystem.Instance.DeleteCache();

                    // Quit app since this is a critical error...
                    System.Windows.Application.Current.Shutdown();
                });
                return;
            }

            ShowCallPage();
        }

        public async void ShowCallPage()
        {
            MainPage = new CallPage();

            // Waits 2 seconds without blocking the UI thread so the call page is shown before the
            // window hides.
            await Task.Delay(2000);

            MessagingCenter.Send(this, "HideWindow");
        }
        #endregion

        #region API

        public void DisplayAlert(string title, string message, string cancel)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK);
        }

        public void BroadcastShowWindow()
        {
            MessagingCenter.Send(this, "ShowWindow");
        }

        public void BroadcastHideWindow()
        {
            MessagingCenter.Send(this, "HideWindow");
        }

        public void BroadcastRestartWindow()
        {
            MessagingCenter.Send(this, "RestartWindow");
        }

        public void BroadcastStartRinging()
        {
            MessagingCenter.Send(this, "StartRinging");
        }

        public void BroadcastStopRinging()
        {
            MessagingCenter.Send(this, "StopRinging");
        }

        public void BroadcastOpenDoor()
        {
            MessagingCenter.Send(this, "OpenDoor");
        }

        public void BroadcastVisitorImage(string url)
        {
            MessagingCenter.Send(this, "VisitorImage", url);
        }
        #endregion
    }
}
