/*
 * Connects one process-wide SDK object to a WebSync signalling server, sends call and device
 * signals through it, and turns the JSON signals it receives into .NET events. Connect validates
 * its arguments, builds a Publisher for outgoing traffic and a new Client for incoming traffic,
 * and the Client's connect callbacks set the shared _isConnected flag. Each send method checks
 * IsConnected, builds a Signal, serializes it, publishes it to channel "/" and reports the publish
 * result through the caller's OnSuccess or OnFailure action. Incoming data arrives through the
 * OnReceive callback that SubscribeToChannel installs, which answers Ping itself and passes other
 * signals to InvokeSignalMessage, or through the Client's OnNotify callback, which acts only on
 * forced unsubscribes. Connect must run before SubscribeToChannel or any sender, and Disconnect
 * clears both the connection flag and the subscription flag when the SDK is connected.
 */
using System;
using System.Linq.Expressions;
using FM;
using FM.WebSync;
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Exceptions;
using NORRIRA.iRTC.Core.Interfaces;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Core.Models.Payloads;
using NORRIRA.iRTC.Core.Utilities;
using Newtonsoft.Json;
using Utilities = NORRIRA.iRTC.Core.Utilities.Utilities;
using System.Reflection;
using Signal = NORRIRA.iRTC.Core.Models.Signal;

namespace NORRIRA.iRTC.SDK
{
    /// <summary>
    /// Single shared object: the constructor is private, so the only instance is the one Instance
    /// creates on its first read, and every caller shares its client, publisher and flags.
    /// </summary>
    public class RtcSdk
    {
        /// <summary>
        /// Holds the object built lazily by Instance; it is never reset, so reconnecting reuses the
        /// same object and its event subscribers.
        /// </summary>
        private static RtcSdk _instance;
        /// <summary>
        /// Created by ConfigureProperties on every Connect. All outgoing signals, including the
        /// automatic Pong replies, are published through it rather than through _websyncClient.
        /// </summary>
        private Publisher _publisher;
        /// <summary>
        /// Replaced on every Connect. Subscriptions, the ClientId stamped into outgoing signals and
        /// IsConnectedToWebSync all read whichever client is current.
        /// </summary>
        private Client _websyncClient;
        /// <summary>
        /// Written by ConfigureProperties; it is static, so it keeps the last URL even though the
        /// publisher built from it is an instance field.
        /// </summary>
        private static string _websyncServerUrl;
        private static string _sessionId;
        private static string _userId;
        /// <summary>
        /// Becomes true after any one subscription succeeds. Unsubscribing does not clear it; only
        /// Disconnect does, and only on its connected branch.
        /// </summary>
        private static bool _isSubscribedToChannels;
        /// <summary>
        /// Creates the object on first use with the null-coalescing assignment; later reads return
        /// the same instance.
        /// </summary>
        public static RtcSdk Instance => _instance ?? (_instance = new RtcSdk());

        #region Events
        /// <summary>
        /// Most events below are typed as plain EventHandler but are raised with a SignalEvent
        /// argument, so handlers cast EventArgs to SignalEvent. OnDisconnected is the exception:
        /// Disconnect raises it with a bare EventArgs, while a stream failure raises it with a
        /// SignalEvent, so that cast must be checked.
        /// </summary>
        public event EventHandler OnConnecting;
        public event EventHandler OnConnected;
        public event EventHandler OnFailedToConnect;
        public event EventHandler OnCallStateChanged;
        public event EventHandler OnDisconnected;
        /// <summary>
        /// Raised after OnDisconnected with the very same SignalEvent object, so both handlers see
        /// one description and one exception.
        /// </summary>
        public event EventHandler<SignalEvent> OnStreamFailure;
        public event EventHandler OnConnectedToWebSync;
        public event EventHandler OnSuccessfullySubscribedToChannel;
        public event EventHandler OnFailedToSubscribeToChannel;
        public event EventHandler OnSuccessfullyUnSubscribedToChannel;
        public event EventHandler OnFailedToUnSubscribeToChannel;
        public event EventHandler OnChannelReceivedSignal;
        /// <summary>
        /// From here down, each event is raised by InvokeSignalMessage (and for OnForcedUnsubscribe
        /// also by OnNotify) when a received signal carries the matching SignalType.
        /// </summary>
        public event EventHandler OnIncomingCall;
        public event EventHandler OnIncomingMessage;
        public event EventHandler OnCallAccepted;
        public event EventHandler OnCallDeclined;
        public event EventHandler OnCallEnded;
        public event EventHandler OnDeadCall;
        public event EventHandler OnCallTimedOut;
        public event EventHandler OnAllDevicesTimedOutForCall;
        public event EventHandler OnCallAlreadyAnswered;
        public event EventHandler OnTimerNotification;
        public event EventHandler OnRecipientChannelBusy;
        public event EventHandler OnProximityNotification;
        public event EventHandler OnOpenDoorNotification;
        public event EventHandler OnRebootDeviceNotification;
        public event EventHandler OnDoorStatus;
        public event EventHandler OnDoorStatusRequest;
        public event EventHandler OnVideoMute;
        public event EventHandler OnCallAcceptRequestGrantedSignal;
        public event EventHandler OnCallAcceptRequestDeniedSignal;
        public event EventHandler OnRefreshData;
        public event EventHandler OnRequestUpdateSignallingError;
        public event EventHandler OnDeviceRinging;
        public event EventHandler OnSignallingStatus;
        public event EventHandler OnApplicationStatus;
        public event EventHandler OnForcedUnsubscribe;
        public event EventHandler OnRequestToCallMobile;
        public event EventHandler OnKioskBusy;
        #endregion

        /// <summary>
        /// Throws on a null or empty URL; otherwise records it and builds a new Publisher for it,
        /// dropping the reference to any publisher from an earlier Connect. The applicationId
        /// parameter is not read here.
        /// </summary>
        private void ConfigureProperties(string websyncServerUrl, string applicationId)
        {
            try
            {
                // Thrown inside the try so it is logged below; Connect's catch then raises
                // OnFailedToConnect for it.
                if (string.IsNullOrEmpty(websyncServerUrl)) throw new Exception("Websync Server Url is null or empty");

                _websyncServerUrl = websyncServerUrl;
                _publisher = new Publisher(_websyncServerUrl);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                // A bare rethrow keeps the original exception and stack trace rather than wrapping
                // it.
                throw;
            }
        }

        /// <summary>
        /// Builds a new Client, attaches the notify handler, packs the authorization data as
        /// connect metadata and starts the connect. The outcome reaches Connect only through
        /// onSuccess and onFailure; exceptions thrown while setting up are logged and wrapped as
        /// "Failed to connect to Signaling".
        /// </summary>
        private void ConnectToWebSync(RtcSdkConnectArgs connectArgs, SingleAction<SignalEvent> onSuccess,
            SingleAction<SignalEvent> onFailure)
        {
            try
            {
                // Every Connect creates a new Client. Any previous client is disconnected first, so
                // its link, retries and handlers can no longer reach this session.
                _websyncClient?.Disconnect();
                _websyncClient = new Client(connectArgs.WebsyncServerUrl);

                _websyncClient.OnServerBind += e =>
                {
                };

                //Build Authorization Meta Data
                var signAuth = new SignallingAuthorization
                {
                    SubscriberType = connectArgs.SubscriberType,
                    ApplicationId = connectArgs.ApplicationId,
                    Token = connectArgs.Token,
                    OverrideAuthorization = connectArgs.OverrideAuthorization
                };

                _websyncClient.OnNotify += (args) =>
                {
                    // Notifications with empty data are ignored. Any other signal type arriving
                    // here is deserialized and then dropped; only ForcedUnsubscribe is acted on.
                    if (!string.IsNullOrEmpty(args.DataJson))
                    {
                        // A DataJson of the literal JSON null deserializes to a null Signal, which
                        // the null-conditional check below skips.
                        var signal = JsonConvert.DeserializeObject<Signal>(args.DataJson);
                        // Server-pushed ForcedUnsubscribe signals come through OnNotify rather than
                        // a channel subscription. The client is disconnected before the event
                        // fires, so OnForcedUnsubscribe handlers already see IsConnected as false.
                        if (signal?.SignalType == SignalType.ForcedUnsubscribe)
                        {
                            this.Disconnect();
                            InvokeEventForSignalType(signal, OnForcedUnsubscribe);
                        }
                    }
                };

                // RequestTimeout is in milliseconds: 60000 (one minute) unless the caller supplies
                // a TimeSpan, e.g. 15 seconds becomes 15000.
                var timeout = 60000;
                if (connectArgs.RequestTimeout.HasValue)
                    timeout = (int)connectArgs.RequestTimeout.Value.TotalMilliseconds;

                // This is converted once, outside the backoff lambda, so every retry uses the same
                // cap, held within int so the default TimeSpan.MaxValue does not wrap to a negative
                // or arbitrary wait. A cap of zero or less makes every retry after the first wait at most that
                // value.
                var maxTimeForRetryBackoff = (int)Math.Min(connectArgs.MaxTimeForRetryBackoff.TotalMilliseconds, int.MaxValue);

                // Retry waits start at 500 ms and double from the previous wait until they reach
                // the cap. With a cap of 3000 ms the waits run 500, 1000, 2000, 3000, 3000 and so
                // on.
                _websyncClient.Connect(new ConnectArgs()
                {
                    RetryMode = connectArgs.RetryMode,
                    RetryBackoff = (e => e.Index == 0 ? 500 : Math.Min(e.LastTimeout * 2, maxTimeForRetryBackoff)),
                    MetaJson = JsonConvert.SerializeObject(signAuth),
                    RequestTimeout = timeout,
                    Synchronous = connectArgs.Synchronous,
                    OnSuccess = (e) =>
                    {
                        // Stays "-" when the server returns no metadata; this string is what
                        // OnConnectedToWebSync reports as the signalling version.
                        var signallingVersion = "-";
                        if (!string.IsNullOrEmpty(e.MetaJson))
                        {
                            var metaObj = JsonConvert.DeserializeObject<AuthorizationResponse>(e.MetaJson);
                            signallingVersion = metaObj.SignalingVersion;
                        }
                        // The version travels in MetaData, which Connect's success callback reads
                        // back as signallingServerVersion.
                        Utilities.RaiseAction(onSuccess, new SignalEvent
                        {
                            MetaData = signallingVersion,
                            Description = "Success"
                        });
                    },
                    OnFailure = (e) => Utilities.RaiseAction(onFailure, new SignalEvent
                    {
                        Description = "Failed to connect to Signaling on: " + connectArgs.WebsyncServerUrl +
                                      ", reason: " + e.ErrorMessage + "."
                    }),
                    OnStreamFailure = (e) =>
                    {
                        // Clearing the flag makes IsConnected false and every send method throw
                        // NotConnectedException until a connect succeeds again, either a new Connect
                        // or the client's own reconnect, which raises OnSuccess once more.
                        _isConnected = false;


                        // Built once and shared by both events below. Subscription state is left
                        // as it was, so IsSubscribedToChannels can stay true after the link drops.
                        var signalEventArgs = new SignalEvent
                        {
                            Description = "Connection to Signalling has been lost for: " +
                                          connectArgs.WebsyncServerUrl + ", reason: " + e.ErrorMessage,
                            Exception = e.Exception
                        };

                        // OnDisconnected runs before OnStreamFailure, so a handler of the latter
                        // already sees the first one's effects.
                        OnDisconnected?.Invoke(this, signalEventArgs);

                        OnStreamFailure?.Invoke(this, signalEventArgs);
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                // Connect's own catch wraps this again, so a caller of Connect sees two layers of
                // wrapping around the original error.
                throw new Exception("Failed to connect to Signaling", e);
            }
        }

        /// <summary>
        /// Copies a received Signal into a SignalEvent and raises the given event. Null CallId,
        /// Description and MetaData become empty strings, so handlers can read those three without
        /// null checks; the channel fields pass through unchanged and may be null. A missing
        /// handler means nothing happens. An exception from any subscriber is logged and rethrown
        /// wrapped, so it propagates back into the caller.
        /// </summary>
        private void InvokeEventForSignalType(Signal signal, EventHandler handler)
        {
            try
            {
                if (handler == null) return;

                handler.Invoke(this, new SignalEvent
                {
                    CallId = signal.CallId ?? "",
                    Description = signal.Description ?? "",
                    MetaData = signal.MetaData ?? "",
                    SignalType = signal.SignalType,
                    FromChannel = signal.FromChannel,
                    ToChannel = signal.ToChannel,
                    ConferenceChannel = signal.ConferenceChannel
                });
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Maps one received signal to one event. A null signal or an Unknown type throws; a type
        /// with no case here, such as Pong, is only logged and nothing is raised. Ping never
        /// reaches this method because OnReceive answers it first.
        /// </summary>
        private void InvokeSignalMessage(Signal signal)
        {
            try
            {
                if (signal == null)
                {
                    throw new Exception("Signal is null or invalid");
                }

                if (signal.SignalType == SignalType.Unknown)
                {
                    throw new Exception("Unknown Signal Type");
                }

                // Each case hands the whole signal to InvokeEventForSignalType; what MetaData
                // holds depends on which send method built the signal.
                switch (signal.SignalType)
                {
                    case SignalType.Unknown:
                        throw new Exception("Unknown signal type received");
                    // MetaData here is the serialized Call object that PlaceCall builds, and
                    // ConferenceChannel is the call channel it created.
                    case SignalType.PlaceCall:
                        InvokeEventForSignalType(signal, OnIncomingCall);
                        break;
                    case SignalType.Message:
                        InvokeEventForSignalType(signal, OnIncomingMessage);
                        break;
                    // MetaData holds the accepting device id that AcceptCall puts there.
                    case SignalType.AcceptCall:
                        InvokeEventForSignalType(signal, OnCallAccepted);
                        break;
                    // MetaData holds the declining device id from DeclineCall; ConferenceChannel
                    // arrives null.
                    case SignalType.DeclineCall:
                        InvokeEventForSignalType(signal, OnCallDeclined);
                        break;
                    case SignalType.EndCall:
                        InvokeEventForSignalType(signal, OnCallEnded);
                        break;
                    case SignalType.DeadCall:
                        InvokeEventForSignalType(signal, OnDeadCall);
                        break;
                    case SignalType.TimedOut:
                        InvokeEventForSignalType(signal, OnCallTimedOut);
                        break;
                    case SignalType.AllDevicesTimedOut:
                        InvokeEventForSignalType(signal, OnAllDevicesTimedOutForCall);
                        break;
                    case SignalType.CallAlreadyAnswered:
                        InvokeEventForSignalType(signal, OnCallAlreadyAnswered);
                        break;
                    // MetaData holds a serialized TimerNotification with time left, duration and
                    // percentage remaining.
                    case SignalType.TimerNotification:
                        InvokeEventForSignalType(signal, OnTimerNotification);
                        break;
                    case SignalType.RecipientChannelBusy:
                        InvokeEventForSignalType(signal, OnRecipientChannelBusy);
                        break;
                    // MetaData holds the serialized DateTime from the proximity arguments.
                    case SignalType.ProximityNotification:
                        InvokeEventForSignalType(signal, OnProximityNotification);
                        break;
                    case SignalType.OpenDoorNotification:
                        InvokeEventForSignalType(signal, OnOpenDoorNotification);
                        break;
                    // MetaData holds the serialized door status; the matching request signal below
                    // carries an empty MetaData.
                    case SignalType.DoorStatus:
                        InvokeEventForSignalType(signal, OnDoorStatus);
                        break;
                    case SignalType.DoorStatusRequest:
                        InvokeEventForSignalType(signal, OnDoorStatusRequest);
                        break;
                    // MetaData holds the JSON boolean from SendVideo, so "true" means show video
                    // and "false" means hide it.
                    case SignalType.VideoMute:
                        InvokeEventForSignalType(signal, OnVideoMute);
                        break;
                    case SignalType.AcceptCallRequestGranted:
                        InvokeEventForSignalType(signal, OnCallAcceptRequestGrantedSignal);
                        break;
                    case SignalType.AcceptCallRequestDenied:
                        InvokeEventForSignalType(signal, OnCallAcceptRequestDeniedSignal);
                        break;
                    // MetaData holds the serialized list of data sets to refresh, or "null" when
                    // the sender gave none.
                    case SignalType.KioskRefreshData:
                        InvokeEventForSignalType(signal, OnRefreshData);
                        break;
                    case SignalType.SignallingError:
                        InvokeEventForSignalType(signal, OnRequestUpdateSignallingError);
                        break;
                    // MetaData repeats the call id that is also in CallId.
                    case SignalType.DeviceRinging:
                        InvokeEventForSignalType(signal, OnDeviceRinging);
                        break;
                    case SignalType.SignallingStatus:
                        InvokeEventForSignalType(signal, OnSignallingStatus);
                        break;
                    case SignalType.ApplicationStatus:
                        InvokeEventForSignalType(signal, OnApplicationStatus);
                        break;
                    // A ForcedUnsubscribe arriving on a subscribed channel is handled the same way
                    // as one arriving through OnNotify: disconnect first, then raise the event.
                    case SignalType.ForcedUnsubscribe:
                        Disconnect();
                        InvokeEventForSignalType(signal, OnForcedUnsubscribe);
                        break;
                    // MetaData holds the sender's whole CallMeArgs object in serialized form.
                    case SignalType.CallMe:
                        InvokeEventForSignalType(signal, OnRequestToCallMobile);
                        break;
                    case SignalType.KioskBusy:
                        InvokeEventForSignalType(signal, OnKioskBusy);
                        break;
                    case SignalType.RebootDeviceNotification:
                        InvokeEventForSignalType(signal, OnRebootDeviceNotification);
                        break;
                    // Logged rather than thrown, so an unexpected type does not fail the receive
                    // callback.
                    default:
                        Log.Error($"No suitable event type found to invoke for this Signal Type: {signal.SignalType}");
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                // Rewraps with the same message, so the original error ends up as the inner
                // exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Reached only through Instance. It sets the connection flag false so IsConnected reads
        /// false before any Connect.
        /// </summary>
        private RtcSdk()
        {
            try
            {
                _isConnected = false;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to create iRTC SDK Object", e);
            }
        }

        /// <summary>
        /// Set true only in Connect's success callback. It is cleared on connect failure, on stream
        /// failure, in Connect's catch and in Disconnect.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Both the SDK flag and the WebSync client's own state must be true. A client that
        /// reconnects on its own sets the flag again through the connect's success callback.
        /// </summary>
        public bool IsConnected => _isConnected && IsConnectedToWebSync();

        /// <summary>
        /// Reports the flag that subscribe success sets; it does not track how many channels remain
        /// subscribed.
        /// </summary>
        public bool IsSubscribedToChannels => _isSubscribedToChannels;

        /// <summary>
        /// Returns false before the first Connect, when no client exists yet.
        /// </summary>
        public bool IsConnectedToWebSync()
        {
            return _websyncClient?.IsConnected ?? false;
        }

        /// <summary>
        /// Validates the arguments, raises OnConnecting, builds the publisher and then starts the
        /// WebSync connect. The final result arrives later through OnConnectedToWebSync and
        /// OnConnected or through OnFailedToConnect. Any exception thrown before the connect is
        /// under way raises OnFailedToConnect and is then rethrown wrapped, so callers must be
        /// ready for both.
        /// </summary>
        public void Connect(RtcSdkConnectArgs rtcSdkConnectArgs)
        {
            try
            {
                var validation = Utilities.ValidateConnectArgs(rtcSdkConnectArgs);
                // Validation failure throws into the catch below, so it raises OnFailedToConnect
                // as well as throwing.
                if (!validation.Result) throw new Exception("Could not Connect, Reason: " + validation.Description);

                //Raise connecting
                var connectingEvent = new SignalEvent
                {
                    Description = "Connecting to iRTC SDK"
                };

                // Raised before any setup, so OnConnecting is followed by OnFailedToConnect if the
                // URL check or client setup then fails.
                OnConnecting?.Invoke(this, connectingEvent);
                // Runs before ConnectToWebSync so _publisher exists by the time the success
                // callback lets the senders run.
                ConfigureProperties(rtcSdkConnectArgs.WebsyncServerUrl, rtcSdkConnectArgs.ApplicationId);
                ConnectToWebSync(rtcSdkConnectArgs, success =>
                {
                    // The signalling version that ConnectToWebSync put in MetaData, "-" when the
                    // server sent none.
                    var signallingServerVersion = success.MetaData;

                    // The flag is set before OnConnectedToWebSync and OnConnected run, so their
                    // handlers read IsConnected as true and may send at once.
                    _isConnected = true;

                    //Raise connectedtowebsync
                    OnConnectedToWebSync?.Invoke(this, new SignalEvent
                    {
                        Description = "SDK successfully connected to Signaling on: " +
                                      rtcSdkConnectArgs.WebsyncServerUrl +
                                      ", Signaling version: " + signallingServerVersion
                    });

                    //Raise connected
                    OnConnected?.Invoke(this, new SignalEvent
                    {
                        Description =
                            $"Successfully connected to iRTC SDK, version: {typeof(RtcSdk).GetTypeInfo().Assembly.GetName().Version}"
                    });
                }, failure =>
                {
                    // Clears the flag even if an earlier session had set it, so the senders throw
                    // NotConnectedException after a failed connect.
                    _isConnected = false;
                    var msg = "Failed to connect to iRTC SDK: " + failure.Description;
                    // The message grows with the exception's message and stack trace only when the
                    // failure carries an exception.
                    if (failure.Exception != null)
                        msg += ", Exception: " + failure.Exception.Message + ", " + failure.Exception.StackTrace;

                    //Raise failed to connect
                    var conFailEvent = new SignalEvent
                    {
                        Description = msg
                    };

                    OnFailedToConnect?.Invoke(this, conFailEvent);
                });
            }
            catch (Exception e)
            {
                //Setting connection property
                _isConnected = false;

                //Raise failed to connect
                var msg = $"Failed to connect to iRTC SDK: {e.Message}, {e}";
                // The description repeats the "Failed to connect" prefix because msg already
                // starts with it.
                var conFailEvent = new SignalEvent
                {
                    Description = "Failed to connect to iRTC SDK: " + msg
                };

                // Raised before the rethrow below, so OnFailedToConnect handlers run even though
                // the caller also gets the exception.
                OnFailedToConnect?.Invoke(this, conFailEvent);
                throw new Exception("Failed to connect to iRtc", e);
            }
        }

        /// <summary>
        /// Subscribes the current client to the channel's path and installs the callbacks for that
        /// subscription. It needs a client from an earlier Connect but does not check IsConnected.
        /// Success, failure and every message received are reported later through the callbacks,
        /// not through the return.
        /// </summary>
        public void SubscribeToChannel(Channel channel)
        {
            try
            {
                if (_websyncClient == null) throw new Exception("Could not subscribe to Channel, WebSyncClient is null");
                if (channel == null) throw new Exception("Could not subscribe to Channel, No channel specified");

                // The subscription path comes from ChannelPath, and the whole channel object goes
                // to the server as metadata.
                var subscribeArgs = new SubscribeArgs(channel.ChannelPath())
                {
                    MetaJson = JsonConvert.SerializeObject(channel),
                    OnSuccess = e =>
                    {
                        // Any successful subscription sets the shared flag; it is not tied to this
                        // particular channel.
                        _isSubscribedToChannels = true;
                        OnSuccessfullySubscribedToChannel?.Invoke(this,
                            new SignalEvent
                            {
                                Description = "Successfully subscribed to channel: " + channel.ChannelPath(),
                                MetaData = channel.ChannelPath()
                            });
                    },
                    OnFailure = e =>
                    {
                        var msg = "Failed to subscribe to channel: " + e.ErrorMessage;
                        OnFailedToSubscribeToChannel?.Invoke(this, new SignalEvent
                        {
                            Description = msg,
                            Exception = e.Exception,
                            MetaData = channel.ChannelPath()
                        });

                        // Logged after the event is raised, with the WebSync exception attached.
                        Log.Error(msg, e.Exception);
                    },
                    OnReceive = e =>
                    {
                        // Messages that arrive while the client is not connected are dropped
                        // without any event.
                        if (e?.Client != null && e.Client.IsConnected)
                        {
                            //parse the incoming message...
                            if (string.IsNullOrEmpty(e.DataJson))
                                throw new Exception(
                                    "Could not send Channel Signal, MetaData is null or invalid, cannot cast to \"Signal\"");
                            // An empty payload or one that deserializes to null throws inside the
                            // receive callback instead of raising an event.
                            var signal = JsonConvert.DeserializeObject<Signal>(e.DataJson);
                            if (signal == null)
                                throw new Exception(
                                    "Could not send Channel Signal, \"Signal\" is null or invalid");

                            //if it's a Ping, then do your own Pong response...
                            if (signal.SignalType == SignalType.Ping)
                            {
                                //recover Id from MetaData
                                var pingId = JsonConvert.DeserializeObject<string>(signal.MetaData);
                                // The reply echoes the ping id: MetaData is a JSON string, so a
                                // ping id abc arrives as "\"abc\"" and goes back out in the same
                                // form. FromChannel is the ping's ToChannel, so the reply appears
                                // to come from the subscribed channel, and ToChannel is left null.
                                var sig = new Signal
                                {
                                    //Set properties
                                    CallId = null,
                                    FromChannel = signal.ToChannel,
                                    ToChannel = null,
                                    SignalType = SignalType.Pong,
                                    ConferenceChannel = null,
                                    Description = "Pong Response",
                                    MetaData = JsonConvert.SerializeObject(pingId)
                                };
                                //create signal
                                var pongJson = JsonConvert.SerializeObject(sig);
                                //publish it...
                                _publisher.Publish(new Publication
                                {
                                    Channel = "/",
                                    MetaJson = pongJson
                                });
                            }
                            else
                            {
                                //pass off the remainder of incoming messages for processing
                                InvokeSignalMessage(signal);
                            }
                        }
                    }
                };

                // Only starts the subscribe; the callbacks above run when the server answers.
                _websyncClient.Subscribe(subscribeArgs);
            }
            catch (Exception e)
            {
                // Null-client and null-channel errors are wrapped here too, so callers see "Failed
                // to subscribe to channels" with the reason inside.
                throw new Exception("Failed to subscribe to channels", e);
            }
        }

        /// <summary>
        /// Takes the channel path string, not a Channel, so callers pass the same ChannelPath used
        /// when subscribing. Success does not clear IsSubscribedToChannels.
        /// </summary>
        public void UnsubscribeFromChannel(string channel)
        {
            try
            {
                if (_websyncClient == null) throw new Exception("Could not unsubscribe from Channel, WebSyncClient is null");
                if (string.IsNullOrEmpty(channel)) throw new Exception("Could not unsubscribe from Channel, No channels specified");


                // The channel string doubles as the event MetaData, letting handlers tell which
                // unsubscribe finished.
                var unsubscribeArgs = new UnsubscribeArgs(channel)
                {
                    OnSuccess = (e) =>
                    {
                        OnSuccessfullyUnSubscribedToChannel?.Invoke(this, new SignalEvent
                        {
                            Description = "Successfully unsubscribed from channel: " + channel,
                            MetaData = channel
                        });
                    },
                    OnFailure = (e) =>
                    {
                        var msg = "Failed to unsubscribe from channel: " + channel;
                        OnFailedToUnSubscribeToChannel?.Invoke(this, new SignalEvent
                        {
                            Description = msg,
                            Exception = e.Exception,
                            MetaData = channel
                        });

                        Log.Error(msg, e.Exception);
                    }
                };

                // Only starts the unsubscribe; the outcome arrives through the callbacks.
                _websyncClient.Unsubscribe(unsubscribeArgs);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to unsubscribe from channels", e);
            }
        }

        /// <summary>
        /// The connection check sits outside the try, so NotConnectedException reaches the caller
        /// unwrapped, while a validation or publish error is wrapped as "Failed to place call". The
        /// other senders follow this same pattern up to GetApplicationStatus.
        /// </summary>
        public void PlaceCall(PlaceCallArgs placeCallArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to place a call",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidatePlaceCallArgs(placeCallArgs);
                if (!validation.Result) throw new Exception("Could not process PlaceCall, Reason: " + validation.Description);

                //PlaceCallArgs
                var callId = placeCallArgs.CallId;
                var fromChannel = placeCallArgs.FromChannel;
                var toChannel = placeCallArgs.ToChannel;
                // The conference channel is named after the call id with the "call" label and
                // takes the caller's channel type; it is returned in OnSuccess so the caller can
                // use it for the call.
                var conferenceChannel = new Channel(callId, "call", fromChannel.Type);
                // Carried only inside the Call metadata, not as a separate signal field.
                var fromCallMe = placeCallArgs.FromCallMe;

                //Build Call meta data
                var callObj = new Call
                {
                    CallId = callId,
                    FromClientId = _websyncClient.ClientId.ToString(),
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    ConferenceChannel = conferenceChannel,
                    Description = "Call from: " + fromChannel.ChannelPath() + " to: " + toChannel.ChannelPath(),
                    State = CallState.Outbound,
                    AdditionalInfo = placeCallArgs.AdditionalInfo ?? "",
                    ApartmentNumber = placeCallArgs.ApartmentNumber ?? "",
                    BuildingName = placeCallArgs.BuildingName ?? "",
                    ImageId = placeCallArgs.ImageId ?? "",
                    NorriraKioskId = placeCallArgs.NorriraKioskId ?? "",
                    StartTime = DateTime.UtcNow,
                    ToClientId = "",
                    FromCallMe = fromCallMe

                };

                //Prepare signal...
                var signal = new Signal
                {
                    CallId = callId,
                    FromClientId = _websyncClient.ClientId.ToString(),
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.PlaceCall,
                    ConferenceChannel = conferenceChannel,
                    Description = "Placing a call From: " + fromChannel.ChannelPath() + " To: " + toChannel.ChannelPath() + ", Call Id: " + callId,
                    MetaData = JsonConvert.SerializeObject(callObj)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                // Every signal is published to the root channel "/"; the destination is carried
                // only inside the signal JSON as ToChannel. The publish result decides which
                // caller callback runs.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    // Success means the publish was accepted, hence "queued"; it does not mean the
                    // recipient answered.
                    Utilities.RaiseAction(placeCallArgs.OnSuccess, new SignalEvent
                    {
                        ConferenceChannel = conferenceChannel,
                        Description = "Successfully queued a call request to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(placeCallArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a call request to channel: " + toChannelPath + ", reason: " +
                                      publishResponse.Error,
                        MetaData = publishResponse.MetaJson
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to place call", e);
            }
        }

        /// <summary>
        /// Sends AcceptCall with the accepting device id as MetaData and the apartment and
        /// conference channels passed straight through from the arguments. The conference channel
        /// should be the one the incoming call carried.
        /// </summary>
        public void AcceptCall(AcceptCallArgs acceptCallArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to accept a call",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateAcceptCallArgs(acceptCallArgs);
                if (!validation.Result) throw new Exception("Could not process AcceptCall, Reason: " + validation.Description);


                //AcceptCallArgs
                var callId = acceptCallArgs.CallId;
                var fromChannel = acceptCallArgs.FromChannel;
                var toChannel = acceptCallArgs.ToChannel;

                //Prepare signal...
                var signal = new Signal
                {
                    CallId = callId,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    FromClientId = _websyncClient.ClientId.ToString(),
                    ApartmentChannel = acceptCallArgs.ApartmentChannel,
                    SignalType = SignalType.AcceptCall,
                    ConferenceChannel = acceptCallArgs.ConferenceChannel,
                    Description = fromChannel.ChannelPath() + " Accepting a call From: " + toChannel.ChannelPath() + ",  Call Id: " + callId,
                    MetaData = acceptCallArgs.DeviceId
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                // Unlike PlaceCall's failure report, this one does not include the publish error
                // or its metadata.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(acceptCallArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a call accept request to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(acceptCallArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a call accept request channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to accept call", e);
            }
        }

        /// <summary>
        /// Sends DeclineCall with the device id as MetaData and no conference channel. Unlike
        /// AcceptCall, it does not stamp this client's ClientId into the signal.
        /// </summary>
        public void DeclineCall(DeclineCallArgs declineCallArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to decline a call",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateDeclineCallArgs(declineCallArgs);
                if (!validation.Result) throw new Exception("Could not process DeclineCall, Reason: " + validation.Description);

                //Get your id (this is needed to determine who to send the decline back to)..
                var callId = declineCallArgs.CallId;
                var fromChannel = declineCallArgs.FromChannel;
                var toChannel = declineCallArgs.ToChannel;
                var deviceId = declineCallArgs.DeviceId;

                //Prepare signal...
                var signal = new Signal
                {
                    CallId = callId,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.DeclineCall,
                    ConferenceChannel = null,
                    Description = fromChannel.ChannelPath() + " Declining Call From: " + toChannel.ChannelPath() + ", Call Id: " + callId,
                    MetaData = deviceId
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                // Publishes to the root channel like every other sender, so routing depends on the
                // ToChannel inside the signal.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(declineCallArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a call decline request to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(declineCallArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a call decline request channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to decline call", e);
            }
        }

        /// <summary>
        /// Sends EndCall for the given call and conference channel, with an optional reason added
        /// to the description.
        /// </summary>
        public void EndCall(EndCallArgs endCallArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to end a call",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateEndCallArgs(endCallArgs);
                if (!validation.Result) throw new Exception("Could not process EndCall, Reason: " + validation.Description);

                //EndCallArgs
                var callId = endCallArgs.CallId;
                var fromChannel = endCallArgs.FromChannel;
                var toChannel = endCallArgs.ToChannel;
                var conferenceChannel = endCallArgs.ConferenceChannel;

                // A reason of "timeout" adds "Reason: timeout" after the call id; a null or empty
                // reason leaves the description ending in ". ".
                var reason = string.IsNullOrEmpty(endCallArgs.Reason) ? "" : "Reason: " + endCallArgs.Reason;

                //Prepare signal...
                var signal = new Signal
                {
                    CallId = callId,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.EndCall,
                    ConferenceChannel = conferenceChannel,
                    Description =
                        fromChannel?.ChannelPath() + " Ending Call From: " + toChannel?.ChannelPath() + ", Call Id: " +
                        callId + ". " + reason
                };

                var signalJson = JsonConvert.SerializeObject(signal);

                //## Publish ##
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    // Success and failure texts name the call id, not a channel, unlike the other
                    // senders.
                    Utilities.RaiseAction(endCallArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a call end request for call: " + callId
                    });
                }
                else
                    Utilities.RaiseAction(endCallArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a call end request for call: " + callId
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to end call", e);
            }
        }

        /// <summary>
        /// Sends the remaining-time figures for a call as a serialized TimerNotification in
        /// MetaData, so receivers deserialize MetaData to read them.
        /// </summary>
        public void SendTimerNotification(TimerNotificationArgs timerNotificationArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send timer notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateTimerNotificationArgs(timerNotificationArgs);
                if (!validation.Result) throw new Exception("Could not process timer notification, Reason: " + validation.Description);

                var callId = timerNotificationArgs.CallId;
                var fromChannel = timerNotificationArgs.FromChannel;
                var toChannel = timerNotificationArgs.ToChannel;

                //Build meta data
                var timer = new TimerNotification
                {
                    TimeLeftInSeconds = timerNotificationArgs.TimeLeftInSeconds,
                    CallDurationTimeInSeconds = timerNotificationArgs.CallDurationTimeInSeconds,
                    PercentageTimeRemaining = timerNotificationArgs.PercentageTimeRemaining,
                    Description = timerNotificationArgs.Description
                };

                //Prepare signal...
                var signal = new Signal
                {
                    CallId = callId,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.TimerNotification,
                    Description = "Timer notification from: " + fromChannel.ChannelPath() + " to: " + toChannel.ChannelPath() + ", Call Id: " + callId,
                    MetaData = JsonConvert.SerializeObject(timer)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                // Publish outcome alone picks the callback; no timer state is kept here.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(timerNotificationArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a timer notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(timerNotificationArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a timer notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to send call timer notification", e);
            }
        }

        /// <summary>
        /// Sends a ProximityNotification with no call id, the caller's own description and the
        /// serialized DateTime in MetaData.
        /// </summary>
        public void SendProximityNotification(ProximityNotificationArgs proximityNotificationArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send proximity notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateProximityNotificationArgs(proximityNotificationArgs);
                if (!validation.Result) throw new Exception("Could not send Proxmity Notification, Reason: " + validation.Description);

                var fromChannel = proximityNotificationArgs.FromChannel;
                var toChannel = proximityNotificationArgs.ToChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = null,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.ProximityNotification,
                    Description = proximityNotificationArgs.Description,
                    MetaData = JsonConvert.SerializeObject(proximityNotificationArgs.DateTime)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                // The publish result is reported but not retried; a thrown error is wrapped below.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(proximityNotificationArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a proximity notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(proximityNotificationArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a proximity notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue a proximity notification", e);
            }
        }

        /// <summary>
        /// Sends an OpenDoorNotification with no call id and the serialized DateTime in MetaData.
        /// </summary>
        public void SendOpenDoorNotification(OpenDoorNotificationArgs openDoorNotificationArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send open door notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateOpenDoorNotificationArgs(openDoorNotificationArgs);
                if (!validation.Result) throw new Exception("Could not send Proxmity Notification, Reason: " + validation.Description);

                //OpenDoorNotificationArgs
                var fromChannel = openDoorNotificationArgs.FromChannel;
                var toChannel = openDoorNotificationArgs.ToChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = null,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.OpenDoorNotification,
                    Description = "Open Door notification from: " + fromChannel.ChannelPath() + " to: " + toChannel.ChannelPath(),
                    MetaData = JsonConvert.SerializeObject(openDoorNotificationArgs.DateTime)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(openDoorNotificationArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued an open door notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(openDoorNotificationArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue an open door notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue an open door notification", e);
            }
        }

        /// <summary>
        /// Sends a RebootDeviceNotification with no call id and the serialized DateTime in
        /// MetaData.
        /// </summary>
        public void SendRebootDeviceNotification(RebootDeviceNotificationArgs rebootDeviceNotificationArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send reboot device notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateRebootDeviceNotificationArgs(rebootDeviceNotificationArgs);
                if (!validation.Result) throw new Exception("Could not send Proxmity Notification, Reason: " + validation.Description);

                //RebootDeviceNotificationArgs
                var fromChannel = rebootDeviceNotificationArgs.FromChannel;
                var toChannel = rebootDeviceNotificationArgs.ToChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = null,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.RebootDeviceNotification,
                    Description = "Reboot Device notification from: " + fromChannel.ChannelPath() + " to: " + toChannel.ChannelPath(),
                    MetaData = JsonConvert.SerializeObject(rebootDeviceNotificationArgs.DateTime)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(rebootDeviceNotificationArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a reboot device notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(rebootDeviceNotificationArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a reboot device notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue an reboot device notification", e);
            }
        }

        /// <summary>
        /// Sends a DoorStatusRequest with empty MetaData. It shares DoorStatusArgs and its
        /// validator with SendDoorStatus; only the signal type and MetaData differ.
        /// </summary>
        public void RequestDoorStatus(DoorStatusArgs doorStatusArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send open door status request notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateDoorStatusNotificationArgs(doorStatusArgs);
                if (!validation.Result) throw new Exception("Could not send Door Status Request Notification, Reason: " + validation.Description);

                //DoorStatusArgs
                var fromChannel = doorStatusArgs.FromChannel;
                var toChannel = doorStatusArgs.ToChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = null,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.DoorStatusRequest,
                    Description = "Door Status Request notification from: " + fromChannel.ChannelPath() + " to: " + toChannel.ChannelPath(),
                    MetaData = ""
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(doorStatusArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a door status request notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(doorStatusArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a door status request notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to send door status request notification", e);
            }
        }

        /// <summary>
        /// Sends a DoorStatus signal with the serialized Status in MetaData, the reply form of the
        /// request above.
        /// </summary>
        public void SendDoorStatus(DoorStatusArgs doorStatusArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send open door status notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateDoorStatusNotificationArgs(doorStatusArgs);
                if (!validation.Result) throw new Exception("Could not send Door Status Notification, Reason: " + validation.Description);

                //DoorStatusArgs
                var fromChannel = doorStatusArgs.FromChannel;
                var toChannel = doorStatusArgs.ToChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = null,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.DoorStatus,
                    Description = "Door Status notification from: " + fromChannel.ChannelPath() + " to: " + toChannel.ChannelPath(),
                    MetaData = JsonConvert.SerializeObject(doorStatusArgs.Status)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(doorStatusArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a door status notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(doorStatusArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a door status notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to send door status notification", e);
            }
        }

        /// <summary>
        /// Sends a mute/unmute notification
        /// </summary>
        /// <param name="videoMuteArgs"></param>
        public void SendVideoMute(VideoMuteArgs videoMuteArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send video mute notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateVideoMuteNotificationArgs(videoMuteArgs);
                if (!validation.Result) throw new Exception("Failed to send video mute notification, Reason: " + validation.Description);

                //VideoMuteArgs...
                var fromChannel = videoMuteArgs.FromChannel;
                var toChannel = videoMuteArgs.ToChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = null,
                    FromChannel = fromChannel,
                    ToChannel = toChannel,
                    SignalType = SignalType.VideoMute,
                    Description = "Sending Video Mute Notification from: " + fromChannel.ChannelPath() + " To From: " + toChannel.ChannelPath(),
                    MetaData = JsonConvert.SerializeObject(videoMuteArgs.SendVideo)
                };

                //## Publish ##
                var toChannelPath = toChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                var muteStatus = videoMuteArgs.SendVideo ? "Show" : "Hide";
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(videoMuteArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued a video mute notification to channel: " + toChannelPath + ", mute status: " + muteStatus
                    });
                }
                else
                    Utilities.RaiseAction(videoMuteArgs.OnFailure, new SignalEvent
                    {
                        Description = $"Failed to queue a video mute notification to channel: {toChannelPath}, mute status: {videoMuteArgs.SendVideo}"
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to send video mute notification", e);
            }
        }

        /// <summary>
        /// Publishes one KioskRefreshData signal per kiosk id, each to a server channel built from
        /// that id with the "kiosk" label. OnSuccess or OnFailure runs once per kiosk, so three
        /// kiosks where the second fails give success, failure, success. An exception stops the
        /// loop, and kiosks already published stay published.
        /// </summary>
        public void KioskRefreshData(KioskRefreshArgs kioskRefreshArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send kiosk refresh notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateKioskRefreshArgs(kioskRefreshArgs);
                if (!validation.Result) throw new Exception("Failed to send kiosk update notification, Reason: " + validation.Description);

                foreach (var kiosk in kioskRefreshArgs.Kiosks)
                {
                    //KioskRefreshArgs
                    var fromChannel = kioskRefreshArgs.FromChannel;
                    // Every kiosk channel is built with ChannelType.Server whatever the sender's
                    // type.
                    var toChannel = new Channel(kiosk, "kiosk", ChannelType.Server);
                    // The same data set list goes to every kiosk; a null list serializes to "null"
                    // in MetaData and prints as empty text below.
                    var dataSets = kioskRefreshArgs.DataSets;

                    //signal notification
                    var signal = new Signal
                    {
                        CallId = null,
                        FromChannel = fromChannel,
                        ToChannel = toChannel,
                        SignalType = SignalType.KioskRefreshData,
                        Description = "Sending Kiosk Refresh Notification from: " + fromChannel.ChannelPath() + " To: " + toChannel.ChannelPath(),
                        MetaData = JsonConvert.SerializeObject(dataSets)
                    };

                    //## Publish ##
                    var toChannelPath = toChannel.ChannelPath();
                    var signalJson = JsonConvert.SerializeObject(signal);
                    var publishResponse = _publisher.Publish(new Publication
                    {
                        Channel = "/",
                        MetaJson = signalJson
                    });

                    //## Invoke Result ##
                    if (publishResponse.Successful)
                    {
                        Utilities.RaiseAction(kioskRefreshArgs.OnSuccess, new SignalEvent
                        {
                            Description =
                                $"Successfully queued a kiosk refresh notification to channel: {toChannelPath}, data sets to update: {string.Join(", ", dataSets ?? new string[0])}"
                        });
                    }
                    else
                        Utilities.RaiseAction(kioskRefreshArgs.OnFailure, new SignalEvent
                        {
                            Description = "Failed to queue a kiosk refresh notification to channel: " + toChannelPath
                        });
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue a kiosk refresh notification", e);
            }
        }

        /// <summary>
        /// Sends KioskBusy from the kiosk channel to the device channel with no call id or
        /// MetaData; a receiver sees both as empty strings after InvokeEventForSignalType.
        /// </summary>
        public void SendKioskBusy(KioskBusyArgs kioskBusyArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send kiosk busy notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateKioskBusyArgs(kioskBusyArgs);
                if (!validation.Result) throw new Exception("Failed to send kiosk busy notification, Reason: " + validation.Description);


                //KioskBusyArgs
                var kioskChannel = kioskBusyArgs.KioskChannel;
                var deviceChannel = kioskBusyArgs.DeviceChannel;

                //signal notification
                var signal = new Signal
                {
                    FromChannel = kioskChannel,
                    ToChannel = deviceChannel,
                    SignalType = SignalType.KioskBusy,
                    Description = "Sending kiosk busy Notification from: " + kioskChannel.ChannelPath() + " To: " + deviceChannel.ChannelPath()
                };

                //## Publish ##
                var toChannelPath = deviceChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(kioskBusyArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued kiosk busy notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(kioskBusyArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a kiosk busy notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue a kiosk busy notification", e);
            }
        }

        /// <summary>
        /// Sends CallMe from the device channel to the kiosk channel, serializing the whole
        /// argument object into MetaData.
        /// </summary>
        public void SendCallMe(CallMeArgs callMeArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send callme notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateCallMeArgs(callMeArgs);
                if (!validation.Result) throw new Exception("Failed to send callme notification, Reason: " + validation.Description);

                //CallMeArgs
                var deviceChannel = callMeArgs.DeviceChannel;
                var kioskChannel = callMeArgs.KioskChannel;


                //signal notification
                var signal = new Signal
                {
                    FromChannel = deviceChannel,
                    ToChannel = kioskChannel,
                    SignalType = SignalType.CallMe,
                    Description = "Sending CallMe Notification from: " + deviceChannel.ChannelPath() + " To: " + kioskChannel.ChannelPath(),
                    MetaData = JsonConvert.SerializeObject(callMeArgs)
                };

                //## Publish ##
                var toChannelPath = kioskChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(callMeArgs.OnSuccess, new SignalEvent
                    {
                        Description = $"Successfully queuedcallme notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(callMeArgs.OnFailure, new SignalEvent
                    {
                        Description = $"Failed to queue acallme notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue a callme notification", e);
            }
        }

        /// <summary>
        /// Sends DeviceRinging from the device to the kiosk, with the call id in both CallId and
        /// MetaData.
        /// </summary>
        public void SendIAmRinging(DeviceRingingArgs deviceRingingArgs)
        {
            if (!IsConnected)
                throw new NotConnectedException("Failed to send kiosk refresh notification",
                    new Exception("The iRtc component is not connected"));

            try
            {
                var validation = Utilities.ValidateDeviceRingingArgs(deviceRingingArgs);
                if (!validation.Result) throw new Exception("Failed to send IAmRinging notification, Reason: " + validation.Description);

                //DeviceRingingArgs
                var deviceChannel = deviceRingingArgs.DeviceChannel;
                var kioskChannel = deviceRingingArgs.KioskChannel;

                //signal notification
                var signal = new Signal
                {
                    CallId = deviceRingingArgs.CallId,
                    FromChannel = deviceChannel,
                    ToChannel = kioskChannel,
                    SignalType = SignalType.DeviceRinging,
                    Description = "Sending Device Ringing Notification from: " + deviceChannel.ChannelPath() + " To: " + kioskChannel.ChannelPath() + ", Call Id: " + deviceRingingArgs.CallId,
                    MetaData = deviceRingingArgs.CallId
                };

                //## Publish ##
                var toChannelPath = kioskChannel.ChannelPath();
                var signalJson = JsonConvert.SerializeObject(signal);
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(deviceRingingArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued Device Ringing notification to channel: " + toChannelPath
                    });
                }
                else
                    Utilities.RaiseAction(deviceRingingArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a Device Ringing notification to channel: " + toChannelPath
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to queue a device ringing notification", e);
            }
        }

        /// <summary>
        /// Sends an ApplicationStatus signal with no ToChannel and the application id as MetaData.
        /// Here the connection check sits inside the try, so a NotConnectedException reaches the
        /// caller wrapped in "Failed to get Application Status".
        /// </summary>
        public void GetApplicationStatus(ApplicationStatusRequestArgs applicationStatusRequestArgs)
        {
            try
            {
                if (!IsConnected)
                    throw new NotConnectedException("Failed to Get Application Status ",
                        new Exception("The iRtc component is not connected"));
                var validation = Utilities.ValidateApplicationStatusRequestArgs(applicationStatusRequestArgs);
                if (!validation.Result) throw new Exception("Failed to Application Status, Reason: " + validation.Description);

                //ApplicationStatusRequestArgs
                var fromChannel = applicationStatusRequestArgs.FromChannel;
                var applicationId = applicationStatusRequestArgs.ApplicationId;

                //signal notification
                var signal = new Signal
                {
                    FromChannel = fromChannel,
                    ToChannel = null,
                    SignalType = SignalType.ApplicationStatus,
                    Description = "Application Status Requested from: " + fromChannel.ChannelPath(),
                    MetaData = applicationId
                };

                //## Publish ##
                var signalJson = JsonConvert.SerializeObject(signal);
                // An incoming ApplicationStatus signal is what InvokeSignalMessage maps to
                // OnApplicationStatus.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(applicationStatusRequestArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued an Application Status Request"
                    });
                }
                else
                    Utilities.RaiseAction(applicationStatusRequestArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue an Application Status Request"
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get Application Status", e);
            }
        }

        /// <summary>
        /// Sends a SignallingStatus signal with only FromChannel set. As in GetApplicationStatus,
        /// the connection check is inside the try, so NotConnectedException comes back wrapped.
        /// </summary>
        public void GetSignallingServerStatus(SignallingServerStatusRequestArgs signallingServerStatusRequestArgs)
        {
            try
            {
                if (!IsConnected)
                    throw new NotConnectedException("Failed to Get Signalling Server Status ",
                        new Exception("The iRtc component is not connected"));
                var validation = Utilities.ValidateSignallingServerStatusArgs(signallingServerStatusRequestArgs);
                if (!validation.Result) throw new Exception("Failed to send Signalling Server Status Request notification, Reason: " + validation.Description);

                //SignallingServerStatusRequestArgs
                var fromChannel = signallingServerStatusRequestArgs.FromChannel;

                //signal notification
                var signal = new Signal
                {
                    FromChannel = fromChannel,
                    ToChannel = null,
                    SignalType = SignalType.SignallingStatus,
                    Description = "Signalling Server Status Requested from: " + fromChannel.ChannelPath()
                };

                //## Publish ##
                var signalJson = JsonConvert.SerializeObject(signal);
                // Incoming SignallingStatus signals are the ones InvokeSignalMessage raises as
                // OnSignallingStatus.
                var publishResponse = _publisher.Publish(new Publication
                {
                    Channel = "/",
                    MetaJson = signalJson
                });

                //## Invoke Result ##
                if (publishResponse.Successful)
                {
                    Utilities.RaiseAction(signallingServerStatusRequestArgs.OnSuccess, new SignalEvent
                    {
                        Description = "Successfully queued Signalling Server Status Request"
                    });
                }
                else
                    Utilities.RaiseAction(signallingServerStatusRequestArgs.OnFailure, new SignalEvent
                    {
                        Description = "Failed to queue a Signalling Server Status Request"
                    });
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get Signalling Server Status", e);
            }
        }

        /// <summary>
        /// Stops the current client and returns true. Both OnNotify and InvokeSignalMessage call it
        /// on a forced unsubscribe, from inside the client's own callbacks.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                // OnDisconnected is raised only when the SDK is fully connected. Calling this twice,
                // or before Connect, simply returns true.
                if (IsConnected)
                {
                    // The client is stopped before the flags are cleared, so if that call throws,
                    // the flags keep their values and the error is wrapped below.
                    _websyncClient.Disconnect();
                    _isConnected = false;
                    _isSubscribedToChannels = false;
                    
                    // Raised with a bare EventArgs, unlike the stream-failure path, which raises
                    // it with a SignalEvent.
                    OnDisconnected?.Invoke(this, new EventArgs());
                }
                // A client that lost its link may still be connected or reconnecting on its own:
                // it is stopped too.
                else _websyncClient?.Disconnect();
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to disconnect from iRtc", e);
            }
        }
    }
}
