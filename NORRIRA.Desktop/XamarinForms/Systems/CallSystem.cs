/*
 * Runs the desktop client's side of intercom calls with kiosks. It connects to the RTC SDK over
 * WebSync, subscribes to device, apartment and kiosk channels, reacts to SDK signal events, and
 * drives local media and conferencing for an accepted call. Initialize wires the SDK event
 * handlers, connects, and starts a ten-minute timer that reconnects or resubscribes when the link
 * drops; failed subscriptions are retried after a delay. An incoming call is parsed into localCall
 * and signalEvent, which the call actions read, and those actions do nothing while either is null.
 * Accepting a call runs these steps in order: accept, start local media, join the conference, then
 * send a video-mute notice. Every end path goes through HandleEndCall.
 */
using FM.IceLink;
using FM.WebSync;
using NORRIRA.Desktop.XamarinForms.Models;
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Core.Models.Payloads;
using NORRIRA.iRTC.SDK;
using NORRIRA.iRTC.SDK.Conferencing.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Xamarin.Forms;


namespace NORRIRA.Desktop.XamarinForms.Systems
{
    /// <summary>
    /// Derives from BindableModel so that ConnectedToSdk and ConnectedToChannels are set through
    /// the base SetProperty. IDisposable releases the timer, the channel subscriptions and the SDK
    /// connection.
    /// </summary>
    public class CallSystem : ViewModels.BindableModel, IDisposable
    {
        /// <summary>
        /// Shared instance, created eagerly. The setter and the public constructor let other code
        /// replace it or build separate instances, and each instance holds its own call and channel
        /// state.
        /// </summary>
        public static CallSystem Instance { get; set; } = new CallSystem();

        /// <summary>
        /// Raised at the end of HandleEndCall with null event args. Every end path reaches it,
        /// including TerminateCall and a remote end-call signal.
        /// </summary>
        public event EventHandler CallEnded;

        /// <summary>
        /// Held weakly so this long-lived object does not keep the chat view alive. It stays null
        /// until SetCanvas or the property setter runs.
        /// </summary>
        private WeakReference<Canvas> _canvas = null;

        public Canvas Canvas
        {
            // Returns null, with a log line, in two cases: when no canvas was ever set and when
            // the weak target has been collected. Callers that pass Canvas on to the SDK then pass
            // null.
            get
            {
                if (_canvas == null)
                {
                    LogHelper.Info("Canvas is null!");
                    return null;
                }

                if (_canvas.TryGetTarget(out Canvas canvas))
                {
                    return canvas;
                }
                else
                {
                    LogHelper.Info("Canvas is null!");
                    return null;
                }
            }
            set
            {
                if (value == null) LogHelper.Info("Canvas is set to null!");
                else               LogHelper.Info("Canvas is set.");

                // A null value is still wrapped. From then on the getter takes the TryGetTarget
                // branch and returns null.
                _canvas = new WeakReference<Canvas>(value);
            }
        }

        public void SetCanvas(Canvas chatCanvas)
        {
            LogHelper.Info("Setting Canvas...");
            Canvas = chatCanvas;
            LogHelper.Info("Canvas set!");
        }

        private DateTime lastForcedReconnect;

        /// <summary>
        /// Shared call teardown: stops local media, leaves the conference channel carried by the
        /// signal, marks the call ended, hides the window and raises CallEnded. Any exception,
        /// including the one thrown for a null signal, is logged and swallowed, so later steps are
        /// skipped but the caller continues.
        /// </summary>
        private void HandleEndCall(SignalEvent se)
        {
            try
            {
                LogHelper.Info("Handling an End Call Signal");

                if (se == null) throw new Exception("Error Ending Call, the publish data is null");

                string callId = se.CallId;
                string description = se.Description;

                LogHelper.Info($"Call: {callId} has been ended, reason: {description}");

                StopLocalMedia();

                // leave channel
                if (se.ConferenceChannel != null)
                {
                    LogHelper.Info($"Leaving on channel: {se.ConferenceChannel}");
                    // Leaving needs applicationId, which LoadConfigurationVariables sets.
                    RtcSdkConferencingWpf.Instance.LeaveConference(applicationId, se.ConferenceChannel);
                }

                UpdateLocalCall(CallState.CallEnded);

                //Do not dispose of call system here!

                MessagingCenter.Send(App.Instance, "HideWindow");

                CallEnded?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Applies a remote party's video-mute signal to the layout. MetaData must be a boolean
        /// string such as "True" or "False"; otherwise Convert.ToBoolean throws and the error is
        /// logged. The layout is left alone while local media is not running.
        /// </summary>
        private void HandleVideoMuteNotification(SignalEvent se)
        {
            App.RunOnUIThread(() =>
            {
                try
                {
                    var muted = Convert.ToBoolean(se.MetaData);
                    string muteText = muted ? "Show" : "Hide";
                    LogHelper.Info($"Received a Video Mute Notification from: {se.FromChannel.Id}, mute status = {muteText}");

                    if (!RtcSdkConferencingWpf.Instance.LocalMediaRunning)
                    {
                        LogHelper.Info($"Skip Setting Video Layout. LocalMedia not running. For Video Mute Notification from: {se.FromChannel.Id}, mute status = {muteText}");
                        return;
                    }

                    RtcSdkConferencingWpf.Instance.SetVideoLayout(muted, true);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            });
        }

        /// <summary>
        /// Set by the first Initialize call and never cleared. Later Initialize calls on the same
        /// instance, including calls after Dispose, return at once.
        /// </summary>
        bool _isInitialized = false;

        /// <summary>
        /// Starts or refreshes local video for the current call on the UI thread. On success it
        /// continues into StartConference. On failure the call is marked ended and EndCall runs.
        /// </summary>
        public void StartLocalMedia(bool localMediaMuted)
        {
            App.RunOnUIThread(() =>
            {
                // When media already runs, only the layout is updated, with the negated mute flag,
                // and no conference is joined. If that update throws, the error is shown and
                // execution falls through to a full start below.
                if (RtcSdkConferencingWpf.Instance.LocalMediaRunning)
                {              
                    try
                    {
                        RtcSdkConferencingWpf.Instance.SetVideoLayout(!localMediaMuted, true);
                        return;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        App.Instance.DisplayAlert("Error", ex.ToString(), "OK");
                    }
                }

                // Uses the capture settings and layout preset built by LoadConfigurationVariables,
                // so configuration must have loaded before a call is accepted.
                RtcSdkConferencingWpf.Instance.StartLocalMedia(Canvas, _videoCaptureSettings, localMediaMuted, _layoutPreset).Then((o) =>
                {
                    LogHelper.Info("Local media started.");
                    StartConference(localMediaMuted);
                }).Fail((ex) =>
                {
                    LogHelper.Error(ex, "Could not start local media");
                    UpdateLocalCall(CallState.CallEnded);
                    EndCall();
                });
            });
        }

        /// <summary>
        /// Joins the conference named by the stored signalEvent, so HandleIncomingCall must have
        /// run first. ICE servers, application id and WebSync URL come from
        /// LoadConfigurationVariables. After joining it calls SendVideo(false). That in turn calls
        /// StartLocalMedia(true), and because media is running by then, this only sets the layout
        /// with false.
        /// </summary>
        public void StartConference(bool localMediaMuted)
        {
            App.RunOnUIThread(() =>
            {
                RtcSdkConferencingWpf.Instance.JoinConference(Canvas, iceServers.ToArray(), signalEvent.ConferenceChannel, applicationId, websyncServerUrl, signalEvent.CallId, localMediaMuted, false).Then((o) =>
                {
                    LogHelper.Info("Conference Started.");

                    this.SendVideo(false);

                }).Fail((ex) =>
                {
                    LogHelper.Error("Could not start conference");
                    UpdateLocalCall(CallState.CallEnded);
                    EndCall();
                });
            });
        }

        /// <summary>
        /// Does nothing when the conferencing instance is missing or media is not running. After
        /// the SDK stops media, the canvas children are cleared on the UI thread, which removes the
        /// rendered video views.
        /// </summary>
        public void StopLocalMedia()
        {
            if (RtcSdkConferencingWpf.Instance != null)
            {
                if (RtcSdkConferencingWpf.Instance.LocalMediaRunning)
                {
                    RtcSdkConferencingWpf.Instance.StopLocalMedia(Canvas).Then(op => App.RunOnUIThread(() => Canvas.Children.Clear()));
                }
            }
        }

        public CallSystem()
        {

        }

        /// <summary>
        /// Follows IsConnectedToWebSync on connect and disconnect events. It is set to false on a
        /// failed connect and by DisconnectRtcSdk.
        /// </summary>
        public bool ConnectedToSdk
        {
            get => _connectedToSdk;
            set => SetProperty(ref _connectedToSdk, value);
        }
        private bool _connectedToSdk;

        /// <summary>
        /// Set true by a successful subscription. Set false by a forced unsubscribe, by
        /// CloseChannelSubscriptions and at the start of a retry pass. A delayed resubscribe drops
        /// its work while this is true.
        /// </summary>
        private bool ConnectedToChannels
        {
            get => _connectedToChannels;
            set => SetProperty(ref _connectedToChannels, value);
        }
        private bool _connectedToChannels;


        /// <summary>
        /// The device and apartment channels are rebuilt by each SubscribeToChannels call and stay
        /// null until the first one. Senders such as AcceptCall and OpenDoor pass them along as
        /// they are.
        /// </summary>
        private Channel deviceChannel;
        private Channel apartmentChannel;
        private Channel kioskChannel;

        /// <summary>
        /// Both are read from DataFactory data in LoadConfigurationVariables. They are read again
        /// when a retry pass reloads that data.
        /// </summary>
        private string websyncServerUrl;
        private string applicationId;

        private VideoCaptureSettings _videoCaptureSettings;
        private Call localCall;
        /// <summary>
        /// Replaced by the collection held in DataFactory data each time LoadConfigurationVariables
        /// runs.
        /// </summary>
        private Collection<IceServer> iceServers = new Collection<IceServer>();
        /// <summary>
        /// Resubscribe counter. Each successful subscription resets it to 1, and each retry pass
        /// increments it. A pass also refreshes server data when the counter is a multiple of
        /// _refreshDataAfterChannelSubscriptionAttempts. Starting from 0, the first retry
        /// refreshes. After a success, retries see 1 through 9 without refreshing, and the tenth
        /// retry sees 10 and refreshes.
        /// </summary>
        private int _channelSubscriptionAttempts = 0;
        private TimeSpan _resubscribeInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// 1 while a delayed retry is scheduled, otherwise 0. It is swapped with Interlocked so
        /// that concurrent failure events schedule only one retry.
        /// </summary>
        private int _resubscribePending = 0;
        private int _refreshDataAfterChannelSubscriptionAttempts = 10;
        /// <summary>
        /// Guid of the kiosk last asked to call back. It is set before SendCallMe sends, cleared if
        /// that send fails, and cleared by the first incoming call from that kiosk, which marks
        /// that call as a call-me call.
        /// </summary>
        private string _callMeKioskId;
        DateTime lastReceivedSignalStatus;
        LayoutPreset _layoutPreset;

        /// <summary>
        /// The last signal that set up a call, either an incoming call or a kiosk-busy reply. Call
        /// actions read its FromChannel, CallId and ConferenceChannel. It is not cleared when a
        /// call ends.
        /// </summary>
        SignalEvent signalEvent;
        /// <summary>
        /// IsInCall is true only for these states; the ended or declined states count as not in
        /// a call.
        /// </summary>
        static readonly CallState[] InCallStates =
        {
            CallState.AcceptedCall,
            CallState.CallAccepted,
            CallState.CallSetup,
            CallState.IncomingCall,
            CallState.RingKiosk,
            CallState.RingStarted,
        };

        /// <summary>
        /// Within this class only UpdateLocalCall writes it, and it does so on the UI thread.
        /// SendCallMe uses IsInCall to refuse a second call.
        /// </summary>
        public CallState State { get; set; }

        public bool IsInCall => InCallStates.Contains(State);

        /// <summary>
        /// Read from the API cache on each access. The same id names the device channel and is
        /// matched against call-already-answered metadata.
        /// </summary>
        public string DeviceId => NorriraApiSystem.Instance.Cache.DeviceId;

        System.Timers.Timer connectionTimer;

        /// <summary>
        /// Runs once per instance, and the order matters. The license is set before any SDK use.
        /// Configuration loads before connecting, because ConnectToRtcSdk passes applicationId and
        /// websyncServerUrl. Handlers are wired before connecting so that the OnConnected event,
        /// which triggers channel subscription, is not missed.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized) return;

            _isInitialized = true;

            FM.IceLink.License.SetKey("YOUR_ICELINK_LICENSE_KEY");

            LoadConfigurationVariables();
            ConfigureRtcSdkEventHandlers();
            ConnectToRtcSdk();
            StartConnectionTimer();
        }

        private void StartConnectionTimer()
        {
            // Ticks every ten minutes and repeats. Without a SynchronizingObject, System.Timers
            // raises Elapsed on a thread-pool thread, not the UI thread.
            connectionTimer = new System.Timers.Timer(TimeSpan.FromMinutes(10).TotalMilliseconds);
            connectionTimer.AutoReset = true;
            connectionTimer.Elapsed += CheckConnection;
            connectionTimer.Start();
        }

        /// <summary>
        /// Health check on each tick. With no WebSync connection it re-authenticates, which
        /// refreshes the API token used by ConnectToRtcSdk, and then reconnects. With a connection
        /// but no subscriptions it fetches the building's kiosks and subscribes. Because the method
        /// is async void, this catch is the only place a failure is handled.
        /// </summary>
        protected async void CheckConnection(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                //If the SDK is not connected to web sync token must be expired
                //Try to get a new token
                if (!RtcSdk.Instance.IsConnectedToWebSync())
                {
                    await NorriraApiSystem.Instance.AuthenticateAsync();
                    ConnectToRtcSdk();
                }

                //Not Subscribed and connected to WebSync
                else if (!RtcSdk.Instance.IsSubscribedToChannels)
                {
                    var kiosks = await NorriraApiSystem.Instance.GetBuildingKiosksAsync();
                    this.SubscribeToChannels(kiosks);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

		/// <summary>
		/// Reads connection and media settings from DataFactory data; its Unit, Resident and
		/// FrozenMountain members are read directly, so that data must be loaded first.
		/// applicationId joins the unit guid and resident id: unit G and resident 7 give
		/// "Desktop_G_7".
		/// </summary>
		private void LoadConfigurationVariables()
        {
            applicationId = $"Desktop_{DataFactory.Instance.Data.Unit.Guid}_{DataFactory.Instance.Data.Resident.Id}";
            websyncServerUrl = DataFactory.Instance.Data.FrozenMountain.websync_url;

            _videoCaptureSettings = new VideoCaptureSettings(640, 480, 15);

            iceServers = DataFactory.Instance.Data.FrozenMountain.IceServers;

            // Local video floats at the bottom right at a quarter of the view's width and height,
            // with no margins.
            _layoutPreset = new LayoutPreset
            {
                Mode = LayoutMode.FloatLocal,
                Alignment = FM.IceLink.LayoutAlignment.BottomRight,
                FloatHeight = 0,
                FloatWidth = 0,
                FloatWidthPercent = 0.25,
                FloatHeightPercent = 0.25,
                FloatMarginX = 0,
                FloatMarginY = 0,
            };
        }

        /// <summary>
        /// Asks a kiosk to call this device back. It shows an alert and stops while IsInCall, and
        /// returns on a null kiosk. When the SDK is not connected, it first waits up to ten seconds
        /// to connect and subscribe, and gives up without an alert if that fails. Success is
        /// reported only through the success callback.
        /// </summary>
        public async Task SendCallMe(GetKioskModel kiosk, System.Action success)
        {
            if (IsInCall)
            {
                App.Instance.DisplayAlert("Error", "You are already in a call.", "OK");
                return;
            }

            if (kiosk == null) return;

            Channel kioskChannel = new Channel(kiosk.guid, "kiosk", ChannelType.Kiosk);

            try
            {
                if (!RtcSdk.Instance.IsConnected)
                {
                    var connected = await ConnectAndSubscribeAsync(TimeSpan.FromSeconds(10));

                    if (!connected)
                        return;
                }

                // Stored before sending so that HandleIncomingCall can recognise the kiosk's
                // answering call.
                _callMeKioskId = kiosk.guid;

                RtcSdk.Instance.SendCallMe(new CallMeArgs
                {
                    ApartmentChannel = apartmentChannel,
                    DeviceChannel = deviceChannel,
                    KioskChannel = kioskChannel,
                    OnSuccess = (e) =>
                    {
                        success();
                        LogHelper.Info("Send Call Me succeeded.");
                    },
                    OnFailure = (e) =>
                    {
                        // Cleared on failure so that a later, unrelated call from this kiosk is
                        // not treated as a call-me reply.
                        _callMeKioskId = null;
                        LogHelper.Info("Send Call Me failed.");
                    }
                });

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                App.Instance.DisplayAlert("Error", ex.ToString(), "OK");
                //Terminate the Call.
                TerminateCall();
            }
        }

        /// <summary>
        /// Connects, then waits up to the timeout for the first OnSuccessfullySubscribedToChannel
        /// event. It relies on the OnConnected handler wired by Initialize to subscribe after
        /// connecting. The result is the flag set by the callback, not the WaitAsync return value.
        /// For example, with a 10 s timeout a subscription at 4 s returns true at 4 s, and none
        /// returns false at 10 s.
        /// </summary>
        private async Task<bool> ConnectAndSubscribeAsync(TimeSpan timeout)
        {
            SemaphoreSlim semi = new SemaphoreSlim(0);
            bool subscribed = false;

            EventHandler callback = (object sender, EventArgs args) =>
            {
                subscribed = true;
                semi.Release();
            };

            RtcSdk.Instance.OnSuccessfullySubscribedToChannel += callback;
            this.ConnectToRtcSdk();
            await semi.WaitAsync(timeout).ConfigureAwait(false);
            // Detached afterwards so this one-off callback does not stay attached to the SDK
            // event.
            RtcSdk.Instance.OnSuccessfullySubscribedToChannel -= callback;

            return subscribed;
        }




		/// <summary>
		/// Starts an aggressive-retry connection as a desktop client with the current API token.
		/// Results arrive through the handlers wired in ConfigureRtcSdkEventHandlers; a synchronous
		/// throw is only logged.
		/// </summary>
		private void ConnectToRtcSdk()
        {
            try
            {
                RtcSdk.Instance.Connect(new RtcSdkConnectArgs
                {
                    RetryMode = ConnectRetryMode.Aggressive,
                    ApplicationId = this.applicationId,
                    WebsyncServerUrl = this.websyncServerUrl,
                    SubscriberType = SubscriberType.DesktopClient,
                    Token = NorriraApiSystem.Instance.Token
                });
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// If Disconnect throws, ConnectedToSdk keeps its earlier value.
        /// </summary>
        public void DisconnectRtcSdk()
        {
            LogHelper.Trace("DisconnectRtcSdk()");
            try
            {
                RtcSdk.Instance.Disconnect();
                ConnectedToSdk = false;
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Adds every handler without removing any, and Initialize's flag keeps this to one run per
        /// instance. The conferencing events are only logged.
        /// </summary>
        private void ConfigureRtcSdkEventHandlers()
        {
            try
            {
                RtcSdk.Instance.OnConnecting += this.OnConnecting;
                RtcSdk.Instance.OnConnected += this.OnConnected;
                RtcSdk.Instance.OnFailedToConnect += this.OnFailedToConnect;
                RtcSdk.Instance.OnDisconnected += this.OnDisconnected;
                RtcSdk.Instance.OnConnectedToWebSync += this.OnConnectedToWebSync;
                RtcSdk.Instance.OnSuccessfullySubscribedToChannel += this.OnSuccessfullySubscribedToChannel;
                RtcSdk.Instance.OnFailedToSubscribeToChannel += this.OnFailedToSubscribeToChannel;
                RtcSdk.Instance.OnApplicationStatus += Instance_OnApplicationStatus;
                RtcSdk.Instance.OnSuccessfullyUnSubscribedToChannel += this.OnSuccessfullyUnSubscribedToChannel;
                RtcSdk.Instance.OnFailedToUnSubscribeToChannel += this.OnFailedToUnSubscribeToChannel;
                RtcSdk.Instance.OnForcedUnsubscribe += this.OnForcedUnsubscribe;
                RtcSdk.Instance.OnIncomingCall += this.OnIncomingCall;
                RtcSdk.Instance.OnCallEnded += this.OnCallEnded;
                RtcSdk.Instance.OnDeadCall += this.OnDeadCall;
                RtcSdk.Instance.OnCallAlreadyAnswered += this.OnCallAlreadyAnswered;
                RtcSdk.Instance.OnTimerNotification += this.OnTimerNotification;

                RtcSdk.Instance.OnVideoMute += OnVideoMute;
                RtcSdk.Instance.OnKioskBusy += OnKioskBusy;

                RtcSdkConferencingWpf.Instance.OnLocalMediaStarted += OnConferenceEvent;
                RtcSdkConferencingWpf.Instance.OnLocalMediaStopped += OnConferenceEvent;
                RtcSdkConferencingWpf.Instance.OnJoinConference += OnConferenceEvent;
                RtcSdkConferencingWpf.Instance.OnLeaveConference += OnConferenceEvent;
                RtcSdkConferencingWpf.Instance.OnChangeAudioSource += OnConferenceEvent;
                RtcSdkConferencingWpf.Instance.OnChangeVideoSource += OnConferenceEvent;

                RtcSdkConferencingWpf.Instance.OnAudioInputsAvailable += AudioInputsAvailableEvent;
                RtcSdkConferencingWpf.Instance.OnVideoInputsAvailable += VideoInputsAvailableEvent;


            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Picks the camera. By default it takes the first input; if the "camera" app setting is
        /// set, it takes the input with exactly that name. When the named camera is absent, no
        /// source is set at all, rather than falling back to the first.
        /// </summary>
        private void VideoInputsAvailableEvent(object sender, SourceInput[] sourceInputs)
        {
            SourceInput theSourceInput = sourceInputs.FirstOrDefault();
            string cameraName = ConfigurationManager.AppSettings["camera"];
            if (!string.IsNullOrEmpty(cameraName))
                theSourceInput = sourceInputs.FirstOrDefault(x => x.Name == cameraName);

            if (theSourceInput != null)
            {
                RtcSdkConferencingWpf.Instance.SetVideoSource(theSourceInput);
            }
        }

        /// <summary>
        /// Same rule as the camera choice, using the "mic" app setting.
        /// </summary>
        private void AudioInputsAvailableEvent(object sender, SourceInput[] sourceInputs)
        {
            SourceInput theSourceInput = sourceInputs.FirstOrDefault();
            string micName =  ConfigurationManager.AppSettings["mic"];
            if (!string.IsNullOrEmpty(micName))
                theSourceInput = sourceInputs.FirstOrDefault(x=>x.Name == micName);

            if (theSourceInput != null)
            {
                RtcSdkConferencingWpf.Instance.SetAudioSource(theSourceInput);
            }
        }

        /// <summary>
        /// After each connection it fetches the building's kiosks and subscribes. Because the
        /// method is async void, the catch is what handles a failed fetch.
        /// </summary>
        async void OnConnected(object sender, EventArgs e)
        {
            try
            {
                var data = await NorriraApiSystem.Instance.GetBuildingKiosksAsync();
                //After We Connect We need to Subscribe to The Channels
                SubscribeToChannels(data);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Handles a busy reply. signalEvent is taken from the args and an empty Call is stored so
        /// that TerminateCall's guards pass and the usual teardown and window hide run. Then the
        /// user is told to retry. If args is not a SignalEvent, signalEvent becomes null and
        /// TerminateCall returns without teardown.
        /// </summary>
        private void OnKioskBusy(object sender, EventArgs args)
        {
            LogHelper.Info("OnKioskBusy...");

            signalEvent = args as SignalEvent;
            localCall = new Call();

            try
            {
                TerminateCall();

                var message = @"Cannot connect to the KeyCom right now, the KeyCom is already in a call.
                try again in another minute when it is free";
                App.Instance.DisplayAlert("KeyCom Busy", message, "Ok");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void OnVideoMute(object sender, EventArgs args)
        {
            try
            {
                // Args that are not a SignalEvent make this cast throw, and the error is logged.
                var se = (SignalEvent)args;
                LogHelper.Info($"OnVideoMute called don't show remote.");
                HandleVideoMuteNotification(se);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

        }

        private void OnTimerNotification(object sender, EventArgs args)
        {
            LogHelper.Info("On Timer Notification...");
        }

        /// <summary>
        /// The state becomes CannotConnect whatever the metadata says. The substring test of
        /// MetaData against DeviceId decides only whether the call is torn down.
        /// </summary>
        private void OnCallAlreadyAnswered(object sender, EventArgs args)
        {
            LogHelper.Info($"On Call Already Answered...");

            UpdateLocalCall(CallState.CannotConnect);

            //Don't Terminate the Call if we are the once that answered it.
            if (!((SignalEvent)args).MetaData.Contains(DeviceId))
                TerminateCall();
        }

        /// <summary>
        /// Only hides the window. Call state, media and the conference are left as they are.
        /// </summary>
        private void OnDeadCall(object sender, EventArgs args)
        {
            LogHelper.Info("On Dead Call...");

            App.Instance.BroadcastHideWindow();
        }

        /// <summary>
        /// A remote end goes straight to HandleEndCall, which has no localCall guard, so unlike
        /// TerminateCall it runs even when no local call exists.
        /// </summary>
        private void OnCallEnded(object sender, EventArgs args)
        {
            LogHelper.Info("On Call Ended...");

            try
            {
                var se = (SignalEvent)args;
                HandleEndCall(se);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void OnIncomingMessage(object sender, EventArgs args)
        {
            LogHelper.Info("On Incoming Message...");

        }

        /// <summary>
        /// False when no call is held. Otherwise it is the flag that HandleIncomingCall recomputes
        /// from the kiosk match.
        /// </summary>
        public bool FromCallMe => localCall?.FromCallMe ?? false;

        /// <summary>
        /// Hands the signal to HandleIncomingCall and shows the window. Ringing is broadcast for
        /// any target channel type except Device. For example, a call to the apartment channel
        /// rings, while a call sent to this device's channel does not.
        /// </summary>
        private void OnIncomingCall(object sender, EventArgs args)
        {
            LogHelper.Info("On Incoming Call...");
            var se = (SignalEvent)args;
            HandleIncomingCall(se);
            App.Instance.BroadcastShowWindow();

            //Don't Ring if it is a calmme call
            if(se.ToChannel.Type != ChannelType.Device)
                App.Instance.BroadcastStartRinging();
        }

        /// <summary>
        /// Only records the time and clears ConnectedToChannels, which lets a pending delayed
        /// resubscribe go ahead. No resubscribe is started here.
        /// </summary>
        private void OnForcedUnsubscribe(object sender, EventArgs args)
        {
            lastForcedReconnect = DateTime.Now;

            var se = (SignalEvent)args;

            var text =
                $"A forced disconnect has been issued, reason: {se.Description}";

            ConnectedToChannels = false;

            LogHelper.Info(text);
        }

        private void OnFailedToUnSubscribeToChannel(object sender, EventArgs args)
        {
            try
            {
                var se = (SignalEvent)args;

                LogHelper.Info($"Failed to unsubscribe to channel: {se.Description}, {se.Exception}");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void OnSuccessfullyUnSubscribedToChannel(object sender, EventArgs args)
        {
            try
            {
                var se = (SignalEvent)args;
                LogHelper.Info($"Unsubscribed from channel: {se.Description}");

                if (_isDisposed)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void Instance_OnApplicationStatus(object sender, EventArgs args)
        {
            lastReceivedSignalStatus = DateTime.Now;
        }

        /// <summary>
        /// Every failure event goes to HandleFailedToSubscribeToChannel, which merges them into one
        /// delayed retry.
        /// </summary>
        private void OnFailedToSubscribeToChannel(object sender, EventArgs args)
        {
            try
            {
                var se = (SignalEvent)args;

                LogHelper.Error($"Failed to subscribe to channel: {se.Description}, {se.Exception}");
                HandleFailedToSubscribeToChannel();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Resets the counter to 1, not 0, so the next data refresh comes on the tenth retry rather
        /// than the first.
        /// </summary>
        private void OnSuccessfullySubscribedToChannel(object sender, EventArgs args)
        {
            try
            {
                var se = (SignalEvent)args;

                LogHelper.Info(se.Description);

                ConnectedToChannels = true;
                _channelSubscriptionAttempts = 1;

            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        private void OnConnectedToWebSync(object sender, EventArgs args)
        {
            try
            {
                var se = (SignalEvent)args;

                LogHelper.Info(se.Description);

                ConnectedToSdk = RtcSdk.Instance.IsConnectedToWebSync();
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        private void OnDisconnected(object sender, EventArgs args)
        {
            try
            {
                LogHelper.Info("iRtc SDK disconnected");

                ConnectedToSdk = RtcSdk.Instance.IsConnectedToWebSync();
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }

        }

        /// <summary>
        /// A failed connect makes the client unavailable: the state becomes NotAvailable and any
        /// current call is torn down.
        /// </summary>
        private void OnFailedToConnect(object sender, EventArgs args)
        {
            try
            {
                var se = args as SignalEvent;

                LogHelper.Error("Failed to connect to iRtc SDK. " + se.Description);

                ConnectedToSdk = false;

                UpdateLocalCall(CallState.NotAvailable);
                TerminateCall();
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        private void OnConnecting(object sender, EventArgs args)
        {
            LogHelper.Info("Connecting to iRtc SDK..");
        }

        /// <summary>
        /// Rebuilds the device channel from DeviceId and the apartment channel from the unit guid.
        /// It subscribes to both and to one channel per kiosk; a null list subscribes to device and
        /// apartment only. Kiosk channels are not kept, so CloseChannelSubscriptions unsubscribes
        /// only device and apartment. An exception stops the loop partway and leaves earlier
        /// subscriptions in place.
        /// </summary>
        public void SubscribeToChannels(List<GetKioskModel> kiosks = null)
        {
            try
            {
                deviceChannel    = new Channel(DeviceId, "device", ChannelType.Device);
                apartmentChannel = new Channel(DataFactory.Instance.Data.Unit.Guid.ToString(), "apartment", ChannelType.Apartment);

                RtcSdk.Instance.SubscribeToChannel(deviceChannel);
                RtcSdk.Instance.SubscribeToChannel(apartmentChannel);

                // Subscribe to the Kiosk Channels...
                foreach (var kiosk in kiosks ?? new List<GetKioskModel>())
                {
                    Channel kioskChannel = new Channel(kiosk.guid, "kiosk", ChannelType.Kiosk);
                    RtcSdk.Instance.SubscribeToChannel(kioskChannel);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Requests unsubscription for the two stored channels. It clears ConnectedToChannels at
        /// once, without waiting for the SDK's confirmation.
        /// </summary>
        void CloseChannelSubscriptions()
        {
            try
            {
                if (deviceChannel != null)
                {
                    RtcSdk.Instance.UnsubscribeFromChannel(deviceChannel.ChannelPath());
                }

                if (apartmentChannel != null)
                {
                    RtcSdk.Instance.UnsubscribeFromChannel(apartmentChannel.ChannelPath());
                }

                ConnectedToChannels = false;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void OnConferenceEvent(object sender, ConferencingEvent e)
        {
            LogHelper.Info(e.Description);
        }

        /// <summary>
        /// Sets State on the UI thread and copies it into localCall when one exists. An empty
        /// callId or a null conferenceChannel leaves the call's existing value. So
        /// UpdateLocalCall(CallState.CallEnded) changes only the state.
        /// </summary>
        private void UpdateLocalCall(CallState state, string callId = "", Channel conferenceChannel = null)
        {
            App.RunOnUIThread(() =>
            {
                try
                {
                    State = state;

                    if (localCall != null)
                    {
                        localCall.State = state;

                        if (!string.IsNullOrEmpty(callId)) 
                        localCall.CallId = callId;

                        if (conferenceChannel != null)
                            localCall.ConferenceChannel = conferenceChannel;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            });
        }

        /// <summary>
        /// Schedules one resubscribe 30 seconds after a failure, then runs it on the UI thread: an
        /// optional data refresh first, then a fresh kiosk fetch and subscription.
        /// </summary>
        private void HandleFailedToSubscribeToChannel()
        {
            try
            {
                // One retry is pending at a time; failures while it waits are covered by it.
                if (_isDisposed || Interlocked.Exchange(ref _resubscribePending, 1) == 1)
                {
                    return;
                }

                Task.Run(async () =>
                {
                    await Task.Delay(_resubscribeInterval);
                    // Cleared before the checks below, so a failure after this point can schedule
                    // a new retry even if this pass returns early.
                    _resubscribePending = 0;

                    // Disposal, or a subscription that succeeded during the delay, cancels this
                    // pass.
                    if (_isDisposed || ConnectedToChannels)
                    {
                        return;
                    }

                    App.RunOnUIThread(async () =>
                    {
                        ConnectedToChannels = false;

                        //Reinitialize Kiosks with Brand new data from the server.
                        if ((_channelSubscriptionAttempts % _refreshDataAfterChannelSubscriptionAttempts) == 0)
                        {
                            try
                            {
                                LogHelper.Info("Refreshing kiosk data due to WebSync Channel Resubscription.");

                                await DataFactory.Instance.RefreshAllDataAsync();

                                //Set the Websync Urls and such
                                LoadConfigurationVariables();
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error(ex);
                            }
                        }

                        try
                        {
                            // Incremented before the fetch, so a pass whose fetch fails still
                            // counts toward the next refresh.
                            _channelSubscriptionAttempts++;
                            SubscribeToChannels(await NorriraApiSystem.Instance.GetBuildingKiosksAsync());
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);
                        }
                    });
                });
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        /// <summary>
        /// Parses the call from the signal's JSON metadata and stores it with the signal. It
        /// fetches the visitor image in the background for ordinary calls and sets IncomingCall.
        /// Then it decides whether the call answers a call-me request, tells the kiosk this device
        /// is ringing, and auto-accepts call-me calls. Missing or unparsable metadata drops the
        /// call with a log line, but by then signalEvent has already been replaced.
        /// </summary>
        private void HandleIncomingCall(SignalEvent se)
        {
            App.RunOnUIThread(() =>
            {

                try
                {
                    signalEvent = se;

                    if (string.IsNullOrEmpty(se.MetaData)) throw new Exception("There was an error handling the incoming call, the Call MetaData is missing");

                    Call call = JsonConvert.DeserializeObject<Call>(se.MetaData);

                    localCall = call ?? throw new Exception("There was an error handling the incoming call, the Call MetaData is missing");

                    string callId = call.CallId;
                    string imageId = call.ImageId;

                    LogHelper.Info($"Handling an Incoming Call Signal from: {se.FromChannel.ChannelPath()}, call Id: {callId}, ImageId: {imageId}");

                    // At this point FromCallMe reads the flag as deserialized from the metadata,
                    // before the kiosk match below recomputes it.
                    if (!FromCallMe)
                    {
                        Task.Run(async () =>
                        {
                            try
                            {
                                LogHelper.Info("Getting Visitor Image: " + imageId);
                                var imagePath = await NorriraApiSystem.Instance.GetVisitorImageAsync(imageId);
                                if (imagePath != null)
                                {
                                    LogHelper.Info("Visitor Image: " + imagePath);
                                    App.Instance.BroadcastVisitorImage(imagePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error(ex);
                            }
                        });
                    }


                    localCall.CallId = callId;
                    UpdateLocalCall(CallState.IncomingCall, callId, se.ConferenceChannel);

                    // True only for the first incoming call from the kiosk last sent a call-me
                    // request. Clearing _callMeKioskId makes later calls from that kiosk ordinary.
                    bool requestedCallMe = _callMeKioskId != null && se.FromChannel != null && se.FromChannel.Id == _callMeKioskId;
                    if (requestedCallMe)
                        _callMeKioskId = null;

                    // Both conditions must hold: the sender is the requested kiosk, and either the
                    // payload already flags call-me or the call targets this device's channel. For
                    // example, a call from that kiosk to the apartment channel with the payload
                    // flag false is treated as a normal, ringing call.
                    call.FromCallMe = requestedCallMe && (call.FromCallMe || localCall.ToChannel.Id == deviceChannel.Id);

                    // Sent before any auto-accept, so the kiosk also gets the ringing notice for
                    // call-me calls.
                    SendIAmRinging();

                    //Auto Accept If a CallMe
                    if (call.FromCallMe)
                        AcceptCall();

                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }

            });
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose() always passes true, so the early return is never taken from it and each call
        /// repeats the cleanup. _isDisposed is set first so that pending resubscribe passes stop.
        /// Then the timer, the device and apartment subscriptions and the SDK connection are
        /// released, in that order.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_isDisposed && !disposing) // nothing to do
            {
                return;
            }
            else
            {
                _isDisposed = true;


                // managed resources
                {
                    connectionTimer?.Dispose();
                    CloseChannelSubscriptions();
                    DisconnectRtcSdk();
                }

            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Checked by the failure-retry path, which stops scheduling and running resubscribes once
        /// this is set.
        /// </summary>
        bool _isDisposed;
        #endregion

        /// <summary>
        /// Sends the call started notification with the device id.
        /// which lets us know that we are ringing or connecting to a login screen.
        /// </summary>

        public void SendIAmRinging()
        {
            // Both guards need a call set up by HandleIncomingCall or OnKioskBusy. The notice goes
            // to the channel the signal came from, and a failure ends the call.
            if (localCall == null)
                return;
            if (signalEvent == null)
                return;

            //Send to the kiosk channel
            var kiosk = signalEvent.FromChannel;

            RtcSdk.Instance.SendIAmRinging(new DeviceRingingArgs
            {
                DeviceChannel = deviceChannel,
                KioskChannel = kiosk,
                CallId = localCall.CallId,
                OnSuccess = se =>
                {
                    LogHelper.Info("SendIAmRinging succeeded");
                },
                OnFailure = se =>
                {
                    var description = se.Description;
                    LogHelper.Warn("SendIAmRinging failed: " + description);

                    UpdateLocalCall(CallState.CallEnded);
                    TerminateCall();
                }
            });
        }

        /// <summary>
        /// Stops ringing and marks CallAccepted before asking the SDK. On success the state moves
        /// to CallSetup and StartLocalMedia(true) runs, which leads on to StartConference and
        /// SendVideo(false). On failure the call is torn down.
        /// </summary>
        public void AcceptCall()
        {
            if (localCall == null)
                return;
            if (signalEvent == null)
                return;

            //Stop Ringing...
            App.Instance.BroadcastStopRinging();

            UpdateLocalCall(CallState.CallAccepted);

            // Cleanup and set call status to accepted...
            RtcSdk.Instance.AcceptCall(new AcceptCallArgs
            {
                ApartmentChannel = apartmentChannel,
                ToChannel = signalEvent.FromChannel,
                FromChannel = deviceChannel,
                CallId = localCall.CallId,
                ConferenceChannel = localCall.ConferenceChannel,
                DeviceId = DeviceId,
                OnSuccess = (e) =>
                {
                    LogHelper.Info($"Call accepted: {e.Description}");
                    UpdateLocalCall(CallState.CallSetup);
                    this.StartLocalMedia(true);
                },
                OnFailure = (e) =>
                {
                    LogHelper.Warn($"Accept Failed: {e.Description}");
                    TerminateCall();
                }
            });
        }

        /// <summary>
        /// The state becomes CallDeclined now and CallDeclineConfirmed on success. TerminateCall
        /// then runs in both outcomes, and its HandleEndCall finally sets CallEnded. The decline
        /// goes to the call's FromChannel with the signal's call id.
        /// </summary>
        public void DeclineCall()
        {
            if (localCall == null)
                return;
            if (signalEvent == null)
                return;

            UpdateLocalCall(CallState.CallDeclined);

            // Cleanup and set call status to declined...
            RtcSdk.Instance.DeclineCall(new DeclineCallArgs
            {
                ToChannel = localCall.FromChannel,
                FromChannel = deviceChannel,
                CallId = signalEvent.CallId,
                DeviceId = DeviceId,
                Reason = "Call declined by user",
                OnSuccess = (e) =>
                {
                    LogHelper.Info($"Decline Success: {e.Description}");

                    UpdateLocalCall(CallState.CallDeclineConfirmed);

                    TerminateCall();
                },
                OnFailure = (e) =>
                {
                    LogHelper.Info($"Decline Error: {e.Description}");
                    TerminateCall();
                }
            });
        }

        /// <summary>
        /// Tells the other side whether this client sends video, from the call's target channel
        /// back to its source. On success it reapplies local media with the flag inverted. For
        /// example, SendVideo(true) calls StartLocalMedia(false), which on running media sets the
        /// layout with true.
        /// </summary>
        public void SendVideo(bool sendVideo)
        {
            App.RunOnUIThread(() =>
            {
                if (localCall == null)
                    return;
                if (signalEvent == null)
                    return;

                //Lets mute ourselves..
                RtcSdk.Instance.SendVideoMute(new VideoMuteArgs
                {
                    SendVideo = sendVideo,
                    FromChannel = localCall.ToChannel,
                    ToChannel = localCall.FromChannel,
                    OnSuccess = (e) =>
                    {
                        LogHelper.Info($"Send Video Mute OK");

                        StartLocalMedia(!sendVideo);
                    },
                    OnFailure = (e) =>
                    {
                        LogHelper.Error("Send Video Mute FAIL");
                    }
                });
            });
        }

        /// <summary>
        /// Opens a kiosk's door outside any call. It needs only the device channel from an earlier
        /// SubscribeToChannels and a non-null kiosk. It stamps local time, whereas the in-call
        /// overload uses UTC.
        /// </summary>
        public void OpenDoor(GetKioskModel kiosk)
        {
            RtcSdk.Instance.SendOpenDoorNotification(new OpenDoorNotificationArgs
            {
                 DateTime = DateTime.Now ,
                 Description = "OpenDoor",
                 FromChannel = deviceChannel,
                 ToChannel = new Channel(kiosk.guid, "kiosk", ChannelType.Kiosk),
                 OnSuccess = (e) =>
                 {
                     LogHelper.Info("OpenDoor succeeded");
                 },
                 OnFailure = (e) =>
                 {
                     LogHelper.Error("Open door failed.");
                 }
            });
        }

        /// <summary>
        /// Ringing stops even when there is no call to act on. On success the call is torn down
        /// five seconds later on the UI thread. On failure or an exception it is torn down at once.
        /// </summary>
        public void OpenDoor()
        {
            //Stop Ringing...
            App.Instance.BroadcastStopRinging();

            if (localCall == null)
                return;
            if (signalEvent == null)
                return;


            try
            {
                RtcSdk.Instance.SendOpenDoorNotification(new OpenDoorNotificationArgs
                {
                    DateTime = DateTime.UtcNow,
                    Description = "OpenDoor",
                    FromChannel = deviceChannel,
                    ToChannel = localCall.FromChannel,
                    OnSuccess = (e) =>
                    {
                        LogHelper.Info("OpenDoor OK");

                        Task.Run(async () =>
                        {
                            await Task.Delay(TimeSpan.FromSeconds(5));
                            App.RunOnUIThread(()=> this.TerminateCall());
                        });

                    },
                    OnFailure = (e) =>
                    {
                        LogHelper.Error("OpenDoor Failed");
                        TerminateCall();
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
                App.Instance.DisplayAlert("Error", ex.ToString(), "OK");
                this.TerminateCall();
            }
        }

        /// <summary>
        /// Local hang-up. TerminateCall does the local teardown first. Then, if a call exists, the
        /// remote side is told, the conference is left by channel, the whole instance is disposed
        /// and a window restart is broadcast. Because _isInitialized stays true, Initialize will
        /// not set this instance up again.
        /// </summary>
        public void EndCall()
        {
            //Cleanup/Reset...
            TerminateCall();

            if (localCall != null)
            {
                //set call status to ended
                EndCallArgs args = new EndCallArgs
                {
                    CallId = localCall.CallId,
                    DeviceId = DeviceId,
                    FromChannel = deviceChannel,
                    ToChannel = localCall.FromChannel,
                    Reason = "Desktop Client Ending Call",
                    OnSuccess = (e) =>
                    {

                    },
                    OnFailure = (e) =>
                    {
                        LogHelper.Error("End Call Failed");
                        LogHelper.Error(e.ToString());
                    }
                };

                RtcSdk.Instance.EndCall(args);

                // leave channel
                if (localCall.ConferenceChannel != null)
                {
                    LogHelper.Info($"Leaving on channel: {localCall.ConferenceChannel}");
                    RtcSdkConferencingWpf.Instance.LeaveConference(applicationId, localCall.ConferenceChannel);
                }

                Dispose();

                App.Instance.BroadcastRestartWindow();
            }
        }

        /// <summary>
        /// Local teardown only; nothing is sent to the remote side. The guards make it do nothing
        /// until a call is set up. It reruns HandleEndCall on the stored signal, so each call
        /// raises CallEnded.
        /// </summary>
        public void TerminateCall()
        {
            if (localCall == null)
                return;
            if (signalEvent == null)
                return;

            HandleEndCall(signalEvent);

            UpdateLocalCall(CallState.CallEnded);

            App.Instance.BroadcastHideWindow();
        }
    }
}
