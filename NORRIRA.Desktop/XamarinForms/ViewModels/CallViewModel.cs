/*
 * Drives the call window: it tracks whether the ringing view or the established-call view shows,
 * which buttons are active, the visitor image and a door-open countdown. Commands forward each
 * user action to CallSystem.Instance, while MessagingCenter messages from App.Instance reset the
 * state on HideWindow and ShowWindow and set the visitor image. Apart from IsRingingVisible, the
 * properties are plain auto-properties that raise nothing themselves, so each change is followed
 * by UpdateProperties(false). Message handlers do their work through App.RunOnUIThread so state
 * changes land on the UI thread.
 */
using Humanizer;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Xamarin.Forms;

namespace NORRIRA.Desktop.XamarinForms.ViewModels
{
    public class CallViewModel : BindableModel
    {
        bool _isRingingVisible = true;

        public bool IsRingingVisible
        {
            get => _isRingingVisible;
            set
            {
                SetProperty(ref _isRingingVisible, value);
            }
        }

        /// <summary>
        /// Always the inverse of IsRingingVisible, so exactly one of the two views is flagged at
        /// any time.
        /// </summary>
        public bool IsCallEstablishedVisible => !IsRingingVisible;

        public static ImageSource ImageSourceFromFile(string source)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(source);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return ImageSource.FromUri(image.UriSource);
        }

        public string VisitorImage { get; set; }

        /// <summary>
        /// Recomputed on every read, so each binding refresh builds a new ImageSource; it is null
        /// until a visitor image arrives.
        /// </summary>
        public ImageSource VisitorImageSource
            => VisitorImage != null
            ? ImageSourceFromFile(VisitorImage) : null;

        public bool IsShareVideoEnabled { get; set; }
        public bool IsShareVideoDisabled => !IsShareVideoEnabled;
        public bool IsOpenDoorEnabled { get; set; }
        public bool IsHangupEnabled { get; set; }
        public bool IsDoorOpen { get; set; }
        public bool IsDoorNotOpen => !IsDoorOpen;
        public string DoorOpenText { get; set; }

        /// <summary>
        /// Restores the ringing state with every button enabled and no image; DoorOpenText keeps
        /// its last text. This is the only place IsOpenDoorEnabled is set back to true.
        /// </summary>
        void ResetValues()
        {
            IsRingingVisible = true;
            IsShareVideoEnabled = true;
            IsOpenDoorEnabled = true;
            IsHangupEnabled = true;
            IsDoorOpen = false;
            VisitorImage = null;
            UpdateProperties(false);
        }

        public CallViewModel()
        {
            ResetValues();

            MessagingCenter.Subscribe<App>(App.Instance, "HideWindow", (s) =>
            {
                App.RunOnUIThread(() =>
                {
                    ResetValues();
                });
            });

            MessagingCenter.Subscribe<App>(App.Instance, "ShowWindow", (s) =>
            {
                App.RunOnUIThread(() =>
                {
                    ResetValues();
                    // When CallSystem reports FromCallMe, the ringing view is skipped and the
                    // established-call view shows at once.
                    IsRingingVisible = !Systems.CallSystem.Instance.FromCallMe;
                    UpdateProperties(false);
                });
            });

            MessagingCenter.Subscribe<App, string>(App.Instance, "VisitorImage", (sender, image) =>
            {
                App.RunOnUIThread(() =>
                {
                    LogHelper.Info(image);
                    VisitorImage = image;
                    UpdateProperties(false);
                });
            });
        }

        /// <summary>
        /// Each command is an expression-bodied property, so every read creates a new Command
        /// instance.
        /// </summary>
        public Command AcceptCallCommand
            => new Command(() =>
            {
                // Ringing is stopped before the call is accepted.
                App.Instance.BroadcastStopRinging();

                LogHelper.Info("");
                Systems.CallSystem.Instance.AcceptCall();
                IsRingingVisible = false;
                UpdateProperties(false);
            });

        public Command DeclineCallCommand
            => new Command(() =>
            {
                LogHelper.Info("");
                Systems.CallSystem.Instance.DeclineCall();
            });

        public Command OpenDoorCommand
       => new Command(() =>
       {
           // Blocks repeat presses; once cleared, the flag stays false until ResetValues runs in
           // the constructor or on the next HideWindow or ShowWindow.
           if (!IsOpenDoorEnabled) return;

           LogHelper.Info("");
           IsOpenDoorEnabled = false;
           UpdateProperties(false);

           Systems.CallSystem.Instance.OpenDoor();

           // Queues the countdown on the UI thread so the command returns at once and the bound
           // properties change on the UI thread.
           App.RunOnUIThread(async () => await DoDoorOpenUIAsync());
       });

        public Command SendIAmRingingCommand
            => new Command(() =>
            {
                LogHelper.Info("");
                Systems.CallSystem.Instance.SendIAmRinging();
            });

        public Command ShareVideoCommand
            => new Command(() =>
            {
                LogHelper.Info("");
                // The flag is toggled first and its inverse is sent. Starting from true, the first
                // press sets it to false and calls SendVideo(true), and the next press sets it to
                // true and calls SendVideo(false).
                IsShareVideoEnabled = !IsShareVideoEnabled;
                Systems.CallSystem.Instance.SendVideo(!IsShareVideoEnabled);
                UpdateProperties(false);
            });

        public Command HangUpCommand
            => new Command(() =>
            {
                LogHelper.Info("");
                // Switches back to the ringing view before the call is ended.
                IsRingingVisible = true;
                UpdateProperties(false);
                Systems.CallSystem.Instance.EndCall();
            });

        /// <summary>
        /// Counts down from 5 with a one-second delay per step, so the text reads 5 seconds, 4
        /// seconds, 3 seconds, 2 seconds, then 1 second, and a full run lasts about five seconds.
        /// The loop ends early if IsDoorOpen turns false in the meantime, for example when
        /// ResetValues runs on HideWindow. That check happens only after each delay.
        /// </summary>
        async Task DoDoorOpenUIAsync()
        {
            App.Instance.BroadcastOpenDoor();
            IsDoorOpen = true;
            int secondsLeft = 5;
            do
            {
                DoorOpenText = $"Door is open for {secondsLeft} second{(secondsLeft > 1 ? "s" : "")}";
                secondsLeft--;
                UpdateProperties(false);
                await Task.Delay(TimeSpan.FromSeconds(1));
            } while (secondsLeft > 0 && IsDoorOpen);
            IsDoorOpen = false;
            UpdateProperties(false);
        }
    }
}
