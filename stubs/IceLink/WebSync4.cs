// Stand-in for the IceLink WebSync4 extension (FM.IceLink.WebSync4), which no registry serves: joining
// a conference subscribes to its channel through the FM.WebSync client and reports success; leaving
// unsubscribes. No remote client ever arrives, so no peer connection is made.
using System;
using System.Collections.Generic;
using FM.WebSync;

namespace FM.IceLink.WebSync4
{
    public class PeerClient
    {
        public Dictionary<string, Record> BoundRecords { get; } = new Dictionary<string, Record>();
    }

    public class JoinConferenceArgs
    {
        public JoinConferenceArgs(string conferenceChannel)
        {
            ConferenceChannel = conferenceChannel;
        }

        public string ConferenceChannel { get; }
        public string MetaJson { get; set; }
        public Func<PeerClient, Connection> OnRemoteClient { get; set; }
        public SingleAction<JoinConferenceSuccessArgs> OnSuccess { get; set; }
        public SingleAction<JoinConferenceFailureArgs> OnFailure { get; set; }
    }

    public class JoinConferenceSuccessArgs
    {
    }

    public class JoinConferenceFailureArgs
    {
        public Exception Exception { get; set; }
    }

    public class LeaveConferenceArgs
    {
        public LeaveConferenceArgs(string conferenceChannel)
        {
            ConferenceChannel = conferenceChannel;
        }

        public string ConferenceChannel { get; }
    }

    public static class ClientExtensions
    {
        public static void JoinConference(this Client client, JoinConferenceArgs args)
        {
            client.Subscribe(new SubscribeArgs(args.ConferenceChannel)
            {
                MetaJson = args.MetaJson,
                OnSuccess = e => args.OnSuccess?.Invoke(new JoinConferenceSuccessArgs()),
                OnFailure = e => args.OnFailure?.Invoke(new JoinConferenceFailureArgs { Exception = e.Exception })
            });
        }

        public static void LeaveConference(this Client client, LeaveConferenceArgs args)
        {
            client.Unsubscribe(new UnsubscribeArgs(args.ConferenceChannel));
        }
    }
}
