// Example of the SDK: connects to a signalling server as the channel path given, subscribes to
// it, places a call to a second channel path when one is given, accepts a call that comes in,
// ends a call once it is accepted, and prints every RtcSdk event it receives.
// Usage: SdkExample <signallingUrl> <channelPath> [<targetChannelPath>]
using System;
using System.Reflection;
using System.Threading;
using NORRIRA.iRTC.Core.Models;
using NORRIRA.iRTC.Core.Models.Payloads;
using NORRIRA.iRTC.SDK;

namespace NORRIRA.Examples
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Both the signalling URL and this side's channel path are required. With fewer
            // arguments it prints the usage and returns before touching the SDK.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: SdkExample <signallingUrl> <channelPath> [<targetChannelPath>]");
                return;
            }
            // args[1] serves both as this side's channel and as the ApplicationId in the connect
            // below.
            var me = new Channel(args[1]);
            var sdk = RtcSdk.Instance;
            var print = typeof(Program).GetMethod(nameof(Print), BindingFlags.NonPublic | BindingFlags.Static);
            // Hooks Print to every public RtcSdk event and binds the event's name as Print's first
            // argument, so each raise prints its name. CreateDelegate throws if a handler type
            // cannot take (object, EventArgs).
            foreach (var evt in typeof(RtcSdk).GetEvents())
            {
                var name = evt.Name;
                evt.AddEventHandler(sdk, Delegate.CreateDelegate(evt.EventHandlerType, name, print));
            }

            sdk.OnIncomingCall += (sender, e) =>
            {
                // The hard cast throws unless the SDK hands in a SignalEvent. The answer goes back
                // to the caller's channel in the same conference channel.
                var call = (SignalEvent)e;
                sdk.AcceptCall(new AcceptCallArgs
                {
                    CallId = call.CallId,
                    DeviceId = Environment.MachineName,
                    FromChannel = me,
                    ToChannel = call.FromChannel,
                    ConferenceChannel = call.ConferenceChannel
                });
            };
            sdk.OnCallAccepted += (sender, e) =>
            {
                // Hangs up as soon as the other side accepts, addressing the channel the
                // acceptance came from.
                var call = (SignalEvent)e;
                sdk.EndCall(new EndCallArgs
                {
                    CallId = call.CallId,
                    FromChannel = me,
                    ToChannel = call.FromChannel,
                    ConferenceChannel = call.ConferenceChannel,
                    Reason = "the example hangs up"
                });
            };

            sdk.Connect(new RtcSdkConnectArgs
            {
                WebsyncServerUrl = args[0],
                ApplicationId = args[1],
                Synchronous = true
            });
            // Only IsConnected is checked, so a failed connect ends the program without
            // subscribing or calling Disconnect.
            if (!sdk.IsConnected) return;
            sdk.SubscribeToChannel(me);

            if (args.Length > 2)
            {
                // A call is placed only when a third argument names a target. A new Guid becomes
                // the call id, and the outcome arrives through the two callbacks.
                sdk.PlaceCall(new PlaceCallArgs
                {
                    CallId = Guid.NewGuid().ToString(),
                    FromChannel = me,
                    ToChannel = new Channel(args[2]),
                    OnSuccess = e => Console.WriteLine("PlaceCall: " + e.Description),
                    OnFailure = e => Console.WriteLine("PlaceCall failed: " + e.Description)
                });
            }

            Console.WriteLine("Press Enter to disconnect.");
            // ReadLine gives null at end of input, for example when stdin is redirected or closed.
            // The main thread then sleeps forever, so events keep printing instead of the SDK
            // disconnecting at once.
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            sdk.Disconnect();
        }

        private static void Print(string name, object sender, EventArgs e)
        {
            // When e is not a SignalEvent, the description is empty and no call id is added. With
            // Description "ringing" and CallId "7", it prints "OnIncomingCall: ringing, call 7".
            var signal = e as SignalEvent;
            Console.WriteLine($"{name}: {signal?.Description}{(string.IsNullOrEmpty(signal?.CallId) ? "" : ", call " + signal.CallId)}");
        }
    }
}
