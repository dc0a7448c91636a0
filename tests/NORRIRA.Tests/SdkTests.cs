using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FM.WebSync;
using Newtonsoft.Json;
using NORRIRA.iRTC.Core;
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Exceptions;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Core.Models.Payloads;
using NORRIRA.iRTC.SDK;
using NORRIRA.StandIn;
using Xunit;
using Utilities = NORRIRA.iRTC.Core.Utilities.Utilities;

namespace NORRIRA.Tests
{
    /// <summary>
    /// Starts the signalling stand-in once and keeps the SDK's single instance connected to it as
    /// application "tests", subscribed to the apartment and two kiosk channels: a test that
    /// reconnects without subscribing leaves them to be subscribed again.
    /// </summary>
    public class SignallingFixture : IDisposable
    {
        public const string ApplicationId = "tests";
        /// <summary>
        /// With id, prefix and type, these give the paths "/apartment/a1", "/kiosk/k1" and
        /// "/kiosk/k2", which the tests compare as literals.
        /// </summary>
        public readonly Channel Apartment = new Channel("a1", "apartment", ChannelType.Apartment);
        public readonly Channel Kiosk = new Channel("k1", "kiosk", ChannelType.Kiosk);
        public readonly Channel Kiosk2 = new Channel("k2", "kiosk", ChannelType.Kiosk);
        /// <summary>
        /// Port 0 lets the TcpListener take a free port, and Url reads the real one back from the
        /// listener's endpoint.
        /// </summary>
        public readonly SignallingServer Server = new SignallingServer(0);

        public SignallingFixture()
        {
            Server.Start();
        }

        public RtcSdk Connected()
        {
            var sdk = RtcSdk.Instance;
            // If the SDK is still connected and subscribed from an earlier test, it is reused as
            // it is.
            if (sdk.IsConnected && sdk.IsSubscribedToChannels) return sdk;
            if (!sdk.IsConnected) Connect(Server.Url);
            // Each subscribe waits for its own success event before the next starts, so all three
            // channels are subscribed when the constructor returns. A connected SDK that merely
            // lost its subscriptions is only resubscribed.
            foreach (var channel in new[] { Apartment, Kiosk, Kiosk2 })
                Events.Next("OnSuccessfullySubscribedToChannel", () => sdk.SubscribeToChannel(channel));
            return sdk;
        }

        /// <summary>
        /// Synchronous defaults to true. The retry test passes false so that Connect returns while
        /// the client keeps retrying.
        /// </summary>
        public static void Connect(string url, ConnectRetryMode retryMode = ConnectRetryMode.Intelligent, bool synchronous = true)
        {
            RtcSdk.Instance.Connect(new RtcSdkConnectArgs
            {
                WebsyncServerUrl = url,
                ApplicationId = ApplicationId,
                SubscriberType = SubscriberType.DesktopClient,
                RetryMode = retryMode,
                Synchronous = synchronous
            });
        }

        /// <summary>The URL of a signalling server that has stopped, so a connect to it is refused.</summary>
        public static string ClosedUrl()
        {
            // The server is started only to obtain a free port's URL and then stopped, so nothing
            // listens there and a connect is refused.
            var closed = new SignallingServer(0);
            closed.Start();
            var url = closed.Url;
            closed.Stop();
            return url;
        }

        public void Dispose()
        {
            RtcSdk.Instance.Disconnect();
            Server.Stop();
        }
    }

    /// <summary>Waits for the SDK's events by name.</summary>
    public static class Events
    {
        private class Catcher
        {
            public readonly List<EventArgs> Caught = new List<EventArgs>();
            public readonly TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();
            public int Count;

            /// <summary>
            /// Handle takes (object, EventArgs), so it can bind to the SDK's event types whose
            /// arguments derive from EventArgs.
            /// </summary>
            public void Handle(object sender, EventArgs e)
            {
                lock (Caught)
                {
                    Caught.Add(e);
                    // The task completes when exactly Count events have arrived. Later events are
                    // still collected and trimmed afterwards by Take.
                    if (Caught.Count == Count) Done.TrySetResult(true);
                }
            }
        }

        /// <summary>Runs the action and returns the first <paramref name="count"/> events raised.</summary>
        public static List<SignalEvent> Next(string eventName, Action action, int count = 1)
        {
            // An unknown event name makes GetEvent return null, and the next lines then throw.
            var evt = typeof(RtcSdk).GetEvent(eventName);
            var catcher = new Catcher { Count = count };
            var handler = Delegate.CreateDelegate(evt.EventHandlerType, catcher, typeof(Catcher).GetMethod(nameof(Catcher.Handle)));
            // The handler is attached before the action runs, so events the action raises
            // synchronously are caught too.
            evt.AddEventHandler(RtcSdk.Instance, handler);
            try
            {
                action();
                Assert.True(catcher.Done.Task.Wait(5000), eventName + " was not raised");
                // Arguments that are not a SignalEvent come back as null entries.
                lock (catcher.Caught) return catcher.Caught.Take(count).Select(e => e as SignalEvent).ToList();
            }
            finally
            {
                // The handler is removed even when the wait fails, so no later test is counted by
                // a stale catcher.
                evt.RemoveEventHandler(RtcSdk.Instance, handler);
            }
        }
    }

    [CollectionDefinition("Signalling")]
    public class SignallingCollection : ICollectionFixture<SignallingFixture>
    {
    }

    [Collection("Signalling")]
    public class SdkTests
    {
        private readonly SignallingFixture _fixture;
        private readonly RtcSdk _sdk;
        private readonly Channel _apartment;
        private readonly Channel _kiosk;

        public SdkTests(SignallingFixture fixture)
        {
            _fixture = fixture;
            _sdk = fixture.Connected();
            _apartment = fixture.Apartment;
            _kiosk = fixture.Kiosk;
        }

        /// <summary>
        /// Each entry sends the signal behind one event. The role-named arguments of the last three
        /// are set so that the apartment channel always sends and the kiosk channel receives, which
        /// lets one set of assertions cover every row. The SDK is subscribed to both, so it
        /// receives its own signal.
        /// </summary>
        private Dictionary<string, Action> Sends(FM.SingleAction<SignalEvent> onSuccess)
        {
            var now = DateTime.UtcNow;
            // Used only as AcceptCall's ConferenceChannel, which the validator requires.
            var conference = new Channel("c1", "call", ChannelType.Apartment);
            return new Dictionary<string, Action>
            {
                ["OnIncomingCall"] = () => _sdk.PlaceCall(new PlaceCallArgs { CallId = "c1", FromChannel = _apartment, ToChannel = _kiosk, OnSuccess = onSuccess }),
                ["OnCallAccepted"] = () => _sdk.AcceptCall(new AcceptCallArgs { CallId = "c1", DeviceId = "d1", FromChannel = _apartment, ToChannel = _kiosk, ConferenceChannel = conference, OnSuccess = onSuccess }),
                ["OnCallDeclined"] = () => _sdk.DeclineCall(new DeclineCallArgs { CallId = "c1", DeviceId = "d1", FromChannel = _apartment, ToChannel = _kiosk, OnSuccess = onSuccess }),
                ["OnCallEnded"] = () => _sdk.EndCall(new EndCallArgs { CallId = "c1", FromChannel = _apartment, ToChannel = _kiosk, OnSuccess = onSuccess }),
                ["OnTimerNotification"] = () => _sdk.SendTimerNotification(new TimerNotificationArgs { CallId = "c1", FromChannel = _apartment, ToChannel = _kiosk, OnSuccess = onSuccess }),
                ["OnProximityNotification"] = () => _sdk.SendProximityNotification(new ProximityNotificationArgs { FromChannel = _apartment, ToChannel = _kiosk, DateTime = now, OnSuccess = onSuccess }),
                ["OnOpenDoorNotification"] = () => _sdk.SendOpenDoorNotification(new OpenDoorNotificationArgs { FromChannel = _apartment, ToChannel = _kiosk, DateTime = now, OnSuccess = onSuccess }),
                ["OnRebootDeviceNotification"] = () => _sdk.SendRebootDeviceNotification(new RebootDeviceNotificationArgs { FromChannel = _apartment, ToChannel = _kiosk, DateTime = now, OnSuccess = onSuccess }),
                ["OnDoorStatusRequest"] = () => _sdk.RequestDoorStatus(new DoorStatusArgs { FromChannel = _apartment, ToChannel = _kiosk, DateTime = now, OnSuccess = onSuccess }),
                ["OnDoorStatus"] = () => _sdk.SendDoorStatus(new DoorStatusArgs { FromChannel = _apartment, ToChannel = _kiosk, DateTime = now, OnSuccess = onSuccess }),
                ["OnVideoMute"] = () => _sdk.SendVideoMute(new VideoMuteArgs { FromChannel = _apartment, ToChannel = _kiosk, SendVideo = false, OnSuccess = onSuccess }),
                ["OnKioskBusy"] = () => _sdk.SendKioskBusy(new KioskBusyArgs { KioskChannel = _apartment, DeviceChannel = _kiosk, OnSuccess = onSuccess }),
                ["OnRequestToCallMobile"] = () => _sdk.SendCallMe(new CallMeArgs { DeviceChannel = _apartment, KioskChannel = _kiosk, ApartmentChannel = _apartment, OnSuccess = onSuccess }),
                ["OnDeviceRinging"] = () => _sdk.SendIAmRinging(new DeviceRingingArgs { CallId = "c1", DeviceChannel = _apartment, KioskChannel = _kiosk, OnSuccess = onSuccess })
            };
        }

        [Theory]
        [InlineData("OnIncomingCall", SignalType.PlaceCall)]
        [InlineData("OnCallAccepted", SignalType.AcceptCall)]
        [InlineData("OnCallDeclined", SignalType.DeclineCall)]
        [InlineData("OnCallEnded", SignalType.EndCall)]
        [InlineData("OnTimerNotification", SignalType.TimerNotification)]
        [InlineData("OnProximityNotification", SignalType.ProximityNotification)]
        [InlineData("OnOpenDoorNotification", SignalType.OpenDoorNotification)]
        [InlineData("OnRebootDeviceNotification", SignalType.RebootDeviceNotification)]
        [InlineData("OnDoorStatusRequest", SignalType.DoorStatusRequest)]
        [InlineData("OnDoorStatus", SignalType.DoorStatus)]
        [InlineData("OnVideoMute", SignalType.VideoMute)]
        [InlineData("OnKioskBusy", SignalType.KioskBusy)]
        [InlineData("OnRequestToCallMobile", SignalType.CallMe)]
        [InlineData("OnDeviceRinging", SignalType.DeviceRinging)]
        public void SendReachesTheRecipientsEvent(string eventName, SignalType signalType)
        {
            SignalEvent queued = null;
            // OnSuccess records the sent signal, so the test can also check that the sender's
            // callback ran.
            var send = Sends(e => queued = e)[eventName];

            var received = Events.Next(eventName, send).Single();

            Assert.NotNull(queued);
            Assert.Equal(signalType, received.SignalType);
            Assert.Equal(_kiosk.ChannelPath(), received.ToChannel.ChannelPath());
            Assert.Equal(_apartment.ChannelPath(), received.FromChannel.ChannelPath());
        }

        [Fact]
        public void KioskRefreshSendsOneSignalPerKiosk()
        {
            // One call with two kiosk ids must send two signals, to "/kiosk/k1" and "/kiosk/k2",
            // both subscribed by the fixture. Their order is not fixed, so the paths are sorted
            // before comparing.
            var received = Events.Next("OnRefreshData", () => _sdk.KioskRefreshData(new KioskRefreshArgs
            {
                FromChannel = _apartment,
                Kiosks = new[] { "k1", "k2" },
                DataSets = new[] { "residents" }
            }), 2);

            Assert.Equal(new[] { "/kiosk/k1", "/kiosk/k2" }, received.Select(e => e.ToChannel.ChannelPath()).OrderBy(p => p));
            // The data sets arrive as a JSON array in MetaData.
            Assert.All(received, e => Assert.Equal("[\"residents\"]", e.MetaData));
        }

        [Fact]
        public void ServerAnswersStatusRequests()
        {
            var signalling = Events.Next("OnSignallingStatus", () => _sdk.GetSignallingServerStatus(
                new SignallingServerStatusRequestArgs { FromChannel = _apartment })).Single();
            var application = Events.Next("OnApplicationStatus", () => _sdk.GetApplicationStatus(
                new ApplicationStatusRequestArgs { FromChannel = _apartment, ApplicationId = SignallingFixture.ApplicationId })).Single();

            var server = JsonConvert.DeserializeObject<SignallingServerStatus>(signalling.MetaData);
            var status = JsonConvert.DeserializeObject<ApplicationStatus>(application.MetaData);
            // The status text lists channels with three tabs, so this checks that some connection
            // is subscribed to "/kiosk/k2".
            Assert.Contains("\t\t\t/kiosk/k2", Utilities.DisplaySignallingStatus(server));
            Assert.True(status.Connected);
            Assert.Equal(SubscriberType.DesktopClient, status.Type);
            Assert.Equal(new[] { "/apartment/a1", "/kiosk/k1", "/kiosk/k2" }, status.SubscribedChannels.Distinct().OrderBy(c => c));
        }

        [Fact]
        public void PingIsAnsweredWithPong()
        {
            var pong = new TaskCompletionSource<string>();
            Action<string, string> onPong = (channel, id) => pong.TrySetResult(channel + " " + id);
            _fixture.Server.OnPong += onPong;

            // The server delivers the Ping to "/kiosk/k1". The SDK's Pong comes back with no
            // recipient, so the server raises OnPong with the pong's sender path and the decoded
            // ping id.
            _fixture.Server.Ping("/kiosk/k1", "p1");

            Assert.True(pong.Task.Wait(5000));
            Assert.Equal("/kiosk/k1 p1", pong.Task.Result);
            _fixture.Server.OnPong -= onPong;
        }

        [Fact]
        public void UnsubscribedChannelIsReported()
        {
            var done = Events.Next("OnSuccessfullyUnSubscribedToChannel", () => _sdk.UnsubscribeFromChannel("/kiosk/k2")).Single();
            // "/kiosk/k2" is subscribed again so that the following tests still find it. The
            // event's MetaData carries the path that was left.
            Events.Next("OnSuccessfullySubscribedToChannel", () => _sdk.SubscribeToChannel(_fixture.Kiosk2));

            Assert.Equal("/kiosk/k2", done.MetaData);
        }

        [Fact]
        public void ForcedUnsubscribeDisconnects()
        {
            var forced = Events.Next("OnForcedUnsubscribe", () => _fixture.Server.ForceUnsubscribe(SignallingFixture.ApplicationId)).Single();

            Assert.Equal(SignalType.ForcedUnsubscribe, forced.SignalType);
            Assert.False(_sdk.IsConnected);
        }

        [Fact]
        public void LostLinkRaisesStreamFailureAndReconnects()
        {
            var other = new SignallingServer(0);
            other.Start();
            var url = other.Url;
            // The port is kept so that the replacement servers bind the same address the SDK keeps
            // retrying.
            var port = new Uri(url).Port;
            SignallingFixture.Connect(url);

            // Stopping the server disposes every connection's wire, so the client sees its link
            // drop.
            var failure = Events.Next("OnStreamFailure", other.Stop).Single();

            Assert.StartsWith("Connection to Signalling has been lost for: " + url, failure.Description);
            Assert.False(_sdk.IsConnected);

            var again = new SignallingServer(port);
            // The SDK reconnects to the new server on its own, without another Connect.
            Events.Next("OnConnected", again.Start);
            Assert.True(_sdk.IsConnected);

            // Disconnect while the client reconnects on its own stops it.
            Events.Next("OnStreamFailure", again.Stop);
            // The link is lost again, and Disconnect is called during the retries. A third server
            // then waits 1.5 s to prove that no retry reaches it.
            _sdk.Disconnect();
            var third = new SignallingServer(port);
            third.Start();
            Thread.Sleep(1500);
            var reconnected = _sdk.IsConnectedToWebSync();
            // The server is stopped before the assertion so the port is released whatever the
            // result.
            third.Stop();
            Assert.False(reconnected);
        }

        [Fact]
        public void ConnectAgainStopsTheFailedClient()
        {
            var url = SignallingFixture.ClosedUrl();
            _sdk.Disconnect();
            var failures = 0;
            EventHandler count = (sender, e) => Interlocked.Increment(ref failures);

            // The failed client retries in the background, 500 ms and then 1 s apart.
            Events.Next("OnFailedToConnect", () => SignallingFixture.Connect(url, synchronous: false));
            // The counter is attached only after the first failure, so it counts retries of the
            // old client that would happen once the new Connect has started.
            _sdk.OnFailedToConnect += count;
            SignallingFixture.Connect(_fixture.Server.Url);
            // 1.5 s covers the 500 ms and 1 s retries, so any retry still running would raise a
            // count.
            Thread.Sleep(1500);
            _sdk.OnFailedToConnect -= count;

            Assert.Equal(0, failures);
            Assert.True(_sdk.IsConnected);
        }

        [Fact]
        public void ConnectReportsTheSignallingVersion()
        {
            _sdk.Disconnect();
            Exception sendError = null;
            // The handler sends from inside OnConnected. The test expects no exception, so the SDK
            // must already count as connected when that event fires.
            EventHandler send = (sender, e) =>
            {
                try { _sdk.SendVideoMute(new VideoMuteArgs { FromChannel = _apartment, ToChannel = _kiosk }); }
                catch (Exception ex) { sendError = ex; }
            };
            _sdk.OnConnected += send;

            var connected = Events.Next("OnConnectedToWebSync", () => SignallingFixture.Connect(_fixture.Server.Url)).Single();
            _sdk.OnConnected -= send;

            Assert.Equal($"SDK successfully connected to Signaling on: {_fixture.Server.Url}, Signaling version: stand-in 1.0", connected.Description);
            Assert.True(_sdk.IsConnected);
            Assert.Null(sendError);
        }

        [Fact]
        public void SendWhileNotConnectedThrows()
        {
            Assert.True(_sdk.IsSubscribedToChannels);
            Events.Next("OnDisconnected", () => _sdk.Disconnect());

            Assert.False(_sdk.IsSubscribedToChannels);
            // Empty args would fail validation, yet NotConnectedException is expected, so the
            // connection check has to come before validation.
            Assert.Throws<NotConnectedException>(() => _sdk.SendVideoMute(new VideoMuteArgs()));
            // The status request wraps that exception, so only its InnerException is checked.
            Assert.IsType<NotConnectedException>(Assert.ThrowsAny<Exception>(() =>
                _sdk.GetSignallingServerStatus(new SignallingServerStatusRequestArgs())).InnerException);
        }

        [Fact]
        public void FailedConnectRaisesOnFailedToConnect()
        {
            var url = SignallingFixture.ClosedUrl();

            // An empty URL makes Connect throw and still raise OnFailedToConnect with the reason.
            var empty = Events.Next("OnFailedToConnect", () => Assert.ThrowsAny<Exception>(() => SignallingFixture.Connect(""))).Single();
            // With RetryMode None, a refused connect raises exactly one failure.
            var refused = Events.Next("OnFailedToConnect", () => SignallingFixture.Connect(url, ConnectRetryMode.None)).Single();

            Assert.Contains("Reason: WebSync Server url not specified", empty.Description);
            Assert.StartsWith("Failed to connect to iRTC SDK: Failed to connect to Signaling on: " + url, refused.Description);
            Assert.False(_sdk.IsConnected);
        }
    }
}
