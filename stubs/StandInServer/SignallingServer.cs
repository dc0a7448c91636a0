// Stand-in for the NORRIRA signalling server: accepts FM.WebSync stand-in clients on loopback,
// answers their connect meta with an AuthorizationResponse, keeps their subscriptions, delivers
// each signal published on "/" to the subscribers of its recipient channel, and answers the
// signals that name no recipient (status requests, pongs) itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FM.WebSync;
using Newtonsoft.Json;
using NORRIRA.iRTC.Core;
using NORRIRA.iRTC.Core.Enum;
using NORRIRA.iRTC.Core.Models;

namespace NORRIRA.StandIn
{
    public class SignallingServer
    {
        private const string Version = "stand-in 1.0";
        private readonly TcpListener _listener;
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly HashSet<string> _activeCalls = new HashSet<string>();
        private int _requests;

        private class Connection
        {
            public Wire Wire;
            public Guid ClientId;
            public SignallingAuthorization Authorization;
            public readonly HashSet<string> Channels = new HashSet<string>();
        }

        public SignallingServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Raised with each pong's channel path and ping id.</summary>
        public event Action<string, string> OnPong;

        public string Url => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/websync.ashx";

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var wire = new Wire(_listener.AcceptTcpClient());
                        new Thread(() => Serve(wire)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_connections)
            {
                foreach (var connection in _connections) connection.Wire.Dispose();
                _connections.Clear();
            }
        }

        private void Serve(Wire wire)
        {
            Connection connection = null;
            try
            {
                Message message;
                while ((message = wire.Receive()) != null)
                {
                    Interlocked.Increment(ref _requests);
                    switch (message.Op)
                    {
                        case "connect":
                            connection = Accept(wire, message);
                            break;
                        case "publish":
                            wire.Send(Publish(message));
                            break;
                        case "subscribe":
                        case "unsubscribe":
                        case "bind":
                            wire.Send(ChangeSubscription(connection, message));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Link closed: " + e.Message);
            }
            lock (_connections) _connections.Remove(connection);
            wire.Dispose();
        }

        private Connection Accept(Wire wire, Message message)
        {
            var authorization = JsonConvert.DeserializeObject<SignallingAuthorization>(message.MetaJson ?? "")
                                ?? new SignallingAuthorization();
            var response = new AuthorizationResponse
            {
                Authorized = !string.IsNullOrEmpty(authorization.ApplicationId),
                ApplicationId = authorization.ApplicationId,
                SubscriberType = authorization.SubscriberType,
                IsConferencingSubscriber = authorization.IsConferencingSubsciber,
                SignallingServer = Url,
                SignalingVersion = Version
            };
            var reply = new Message
            {
                Op = "reply",
                Successful = response.Authorized,
                Error = response.Authorized ? null : "Not authorized: no application id",
                MetaJson = JsonConvert.SerializeObject(response)
            };
            if (!response.Authorized)
            {
                wire.Send(reply);
                return null;
            }
            var connection = new Connection { Wire = wire, ClientId = Guid.NewGuid(), Authorization = authorization };
            reply.ClientId = connection.ClientId;
            lock (_connections) _connections.Add(connection);
            wire.Send(reply);
            return connection;
        }

        private static Message ChangeSubscription(Connection connection, Message message)
        {
            var reply = new Message { Op = "reply", Id = message.Id, Channel = message.Channel, Successful = connection != null };
            if (connection == null) reply.Error = "Not connected";
            else if (message.Op == "subscribe") lock (connection.Channels) connection.Channels.Add(message.Channel);
            else if (message.Op == "unsubscribe") lock (connection.Channels) connection.Channels.Remove(message.Channel);
            return reply;
        }

        private Message Publish(Message message)
        {
            var reply = new Message { Op = "reply", Successful = true };
            try
            {
                if (message.Channel != "/") throw new Exception("Only the root channel \"/\" takes publications");
                var signal = JsonConvert.DeserializeObject<Signal>(message.MetaJson ?? "")
                             ?? throw new Exception("The publication's meta JSON holds no Signal");
                TrackCall(signal);
                if (signal.ToChannel != null) Deliver(signal.ToChannel.ChannelPath(), message.MetaJson);
                else Answer(signal);
            }
            catch (Exception e)
            {
                reply.Successful = false;
                reply.Error = e.Message;
            }
            return reply;
        }

        private void TrackCall(Signal signal)
        {
            lock (_activeCalls)
            {
                if (signal.SignalType == SignalType.PlaceCall) _activeCalls.Add(signal.CallId);
                else if (signal.SignalType == SignalType.EndCall || signal.SignalType == SignalType.DeclineCall)
                    _activeCalls.Remove(signal.CallId);
            }
        }

        /// <summary>Answers a signal that is addressed to the server itself.</summary>
        private void Answer(Signal signal)
        {
            switch (signal.SignalType)
            {
                case SignalType.SignallingStatus:
                    Reply(signal, "Signalling Server Status", Status());
                    break;
                case SignalType.ApplicationStatus:
                    Reply(signal, "Application Status for: " + signal.MetaData, Status(signal.MetaData));
                    break;
                case SignalType.Pong:
                    OnPong?.Invoke(signal.FromChannel?.ChannelPath(), JsonConvert.DeserializeObject<string>(signal.MetaData ?? "null"));
                    break;
            }
        }

        private void Reply(Signal request, string description, object status)
        {
            if (request.FromChannel == null) throw new Exception("A status request needs a FromChannel to answer to");
            var answer = new Signal
            {
                SignalType = request.SignalType,
                ToChannel = request.FromChannel,
                Description = description,
                MetaData = JsonConvert.SerializeObject(status)
            };
            Deliver(request.FromChannel.ChannelPath(), JsonConvert.SerializeObject(answer));
        }

        private SignallingServerStatus Status()
        {
            lock (_connections)
            lock (_activeCalls)
                return new SignallingServerStatus
                {
                    Connected = true,
                    Requests = _requests,
                    ActiveCalls = _activeCalls.Count,
                    Connections = _connections.Select(c => new SignallingServerConnection
                    {
                        Type = c.Authorization.SubscriberType,
                        ClientId = c.ClientId.ToString(),
                        ApplicationId = c.Authorization.ApplicationId,
                        IsConferencingSubscriber = c.Authorization.IsConferencingSubsciber,
                        SubscribedChannels = Channels(c).ToList()
                    }).ToList()
                };
        }

        private ApplicationStatus Status(string applicationId)
        {
            var status = new ApplicationStatus();
            lock (_connections)
                foreach (var connection in _connections.Where(c => c.Authorization.ApplicationId == applicationId))
                {
                    status.Connected = true;
                    status.Type = connection.Authorization.SubscriberType;
                    status.SubscribedChannels.AddRange(Channels(connection));
                }
            return status;
        }

        private static string[] Channels(Connection connection)
        {
            lock (connection.Channels) return connection.Channels.ToArray();
        }

        /// <summary>Sends the data to every subscriber of the channel and returns how many got it.</summary>
        private int Deliver(string channelPath, string dataJson)
        {
            var message = new Message { Op = "receive", Channel = channelPath, DataJson = dataJson };
            return Send(c => Channels(c).Contains(channelPath), message);
        }

        private int Send(Func<Connection, bool> recipient, Message message)
        {
            Connection[] recipients;
            lock (_connections) recipients = _connections.Where(recipient).ToArray();
            foreach (var connection in recipients)
            {
                try
                {
                    connection.Wire.Send(message);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Could not send to {connection.ClientId}: {e.Message}");
                }
            }
            return recipients.Length;
        }

        /// <summary>Publishes a Ping to the channel; the pong comes back through OnPong.</summary>
        public int Ping(string channelPath, string pingId)
        {
            var ping = new Signal
            {
                SignalType = SignalType.Ping,
                ToChannel = new Channel(channelPath),
                Description = "Ping Request",
                MetaData = JsonConvert.SerializeObject(pingId)
            };
            return Deliver(channelPath, JsonConvert.SerializeObject(ping));
        }

        /// <summary>Pushes a ForcedUnsubscribe to every client of the application.</summary>
        public int ForceUnsubscribe(string applicationId)
        {
            var signal = new Signal
            {
                SignalType = SignalType.ForcedUnsubscribe,
                Description = "Forced unsubscribe by the signalling server",
                MetaData = applicationId
            };
            var message = new Message { Op = "notify", DataJson = JsonConvert.SerializeObject(signal) };
            return Send(c => c.Authorization.ApplicationId == applicationId, message);
        }
    }
}
