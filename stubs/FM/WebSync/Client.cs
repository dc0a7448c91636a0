// Stand-in for the FM.WebSync client, which no registry serves: connects to the signalling server
// stand-in over loopback (host and port from the URL), retries a failed connect through the
// RetryBackoff while Retry stays true, keeps subscriptions, reports a dropped link through
// OnStreamFailure and then, unless RetryMode is None, connects again the same way, raising OnSuccess
// once more and subscribing its channels again; Disconnect stops it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace FM.WebSync
{
    public class Client
    {
        private readonly string _requestUrl;
        private readonly ConcurrentDictionary<int, Action<Message>> _pending = new ConcurrentDictionary<int, Action<Message>>();
        private readonly ConcurrentDictionary<string, SubscribeArgs> _subscriptions = new ConcurrentDictionary<string, SubscribeArgs>();
        private Wire _wire;
        private int _lastRequestId;
        private volatile bool _disconnected;

        public Client(string requestUrl)
        {
            _requestUrl = requestUrl;
        }

        public event SingleAction<NotifyReceiveArgs> OnNotify;
        public event SingleAction<ServerBindArgs> OnServerBind;

        public Guid ClientId { get; private set; }

        public bool IsConnected => _wire != null;

        public void Connect(ConnectArgs args)
        {
            _disconnected = false;
            if (args.Synchronous == true) ConnectWithRetry(args);
            else Task.Run(() => ConnectWithRetry(args));
        }

        private void ConnectWithRetry(ConnectArgs args)
        {
            var backoff = new BackoffArgs();
            while (!_disconnected)
            {
                var failure = new ConnectFailureArgs { Retry = args.RetryMode != ConnectRetryMode.None };
                try
                {
                    var wire = Wire.Open(_requestUrl, args.RequestTimeout);
                    wire.Send(new Message { Op = "connect", MetaJson = args.MetaJson });
                    var reply = wire.Receive() ?? throw new Exception("The server closed the link");
                    if (reply.Successful)
                    {
                        wire.KeepOpen();
                        ClientId = reply.ClientId;
                        _wire = wire;
                        // A Disconnect made while this attempt ran wins over it.
                        if (_disconnected)
                        {
                            Disconnect();
                            return;
                        }
                        new Thread(() => ReceiveLoop(wire, args)) { IsBackground = true }.Start();
                        foreach (var subscription in _subscriptions.Values) Subscribe(subscription);
                        args.OnSuccess?.Invoke(new ConnectSuccessArgs { MetaJson = reply.MetaJson });
                        return;
                    }
                    wire.Dispose();
                    failure.ErrorMessage = reply.Error;
                    failure.Retry = args.RetryMode == ConnectRetryMode.Aggressive;
                }
                catch (Exception e)
                {
                    failure.ErrorMessage = e.Message;
                    failure.Exception = e;
                }
                if (_disconnected) return;
                args.OnFailure?.Invoke(failure);
                if (!failure.Retry) return;
                backoff.LastTimeout = args.RetryBackoff(backoff);
                backoff.Index++;
                Thread.Sleep(Math.Max(0, backoff.LastTimeout));
            }
        }

        private void ReceiveLoop(Wire wire, ConnectArgs args)
        {
            Exception error = null;
            try
            {
                Message message;
                while ((message = wire.Receive()) != null)
                {
                    Dispatch(message);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            // A link closed by Disconnect is not a failure.
            if (Interlocked.CompareExchange(ref _wire, null, wire) != wire) return;
            wire.Dispose();
            args.OnStreamFailure?.Invoke(new StreamFailureArgs
            {
                ErrorMessage = error?.Message ?? "The server closed the link",
                Exception = error
            });
            if (args.RetryMode != ConnectRetryMode.None) ConnectWithRetry(args);
        }

        private void Dispatch(Message message)
        {
            try
            {
                switch (message.Op)
                {
                    case "reply":
                        if (_pending.TryRemove(message.Id, out var onReply)) onReply(message);
                        break;
                    case "receive":
                        if (_subscriptions.TryGetValue(message.Channel, out var subscription))
                            subscription.OnReceive?.Invoke(new SubscribeReceiveArgs
                            {
                                Client = this,
                                DataJson = message.DataJson
                            });
                        break;
                    case "notify":
                        OnNotify?.Invoke(new NotifyReceiveArgs { DataJson = message.DataJson });
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error("A client callback failed: " + e.Message, e);
            }
        }

        /// <summary>
        /// Sends a request and hands its reply to the callback, or a failed reply when the client
        /// is not connected.
        /// </summary>
        private void Request(Message message, Action<Message> onReply)
        {
            var wire = _wire;
            if (wire == null)
            {
                onReply(new Message { Successful = false, Error = "The client is not connected" });
                return;
            }
            message.Id = Interlocked.Increment(ref _lastRequestId);
            _pending[message.Id] = onReply;
            wire.Send(message);
        }

        public void Subscribe(SubscribeArgs args)
        {
            Request(new Message { Op = "subscribe", Channel = args.Channel, MetaJson = args.MetaJson }, reply =>
            {
                if (reply.Successful)
                {
                    _subscriptions[args.Channel] = args;
                    args.OnSuccess?.Invoke(new SubscribeSuccessArgs());
                }
                else
                    args.OnFailure?.Invoke(new SubscribeFailureArgs
                    {
                        ErrorMessage = reply.Error,
                        Exception = new Exception(reply.Error)
                    });
            });
        }

        public void Unsubscribe(UnsubscribeArgs args)
        {
            Request(new Message { Op = "unsubscribe", Channel = args.Channel }, reply =>
            {
                if (reply.Successful)
                {
                    _subscriptions.TryRemove(args.Channel, out _);
                    args.OnSuccess?.Invoke(new UnsubscribeSuccessArgs());
                }
                else
                    args.OnFailure?.Invoke(new UnsubscribeFailureArgs { Exception = new Exception(reply.Error) });
            });
        }

        public void Bind(BindArgs args)
        {
            Request(new Message { Op = "bind", Records = args.Records }, reply => { });
        }

        public void Disconnect()
        {
            _disconnected = true;
            var wire = Interlocked.Exchange(ref _wire, null);
            wire?.Dispose();
            _subscriptions.Clear();
        }
    }
}
