// Stand-in for the FM.WebSync client library, which no registry serves: the argument types its
// callers hand in and receive.
using System;

namespace FM.WebSync
{
    public enum ConnectRetryMode
    {
        /// <summary>Retries unless the server refused the connect.</summary>
        Intelligent,
        Aggressive,
        None
    }

    public class BackoffArgs
    {
        public int Index { get; set; }
        public int LastTimeout { get; set; }
    }

    public class ConnectArgs
    {
        public string MetaJson { get; set; }
        public ConnectRetryMode RetryMode { get; set; }
        /// <summary>Milliseconds to wait before each retry.</summary>
        public Func<BackoffArgs, int> RetryBackoff { get; set; } = e => 1000;
        public int RequestTimeout { get; set; } = 15000;
        public bool? Synchronous { get; set; }
        public SingleAction<ConnectSuccessArgs> OnSuccess { get; set; }
        public SingleAction<ConnectFailureArgs> OnFailure { get; set; }
        public SingleAction<StreamFailureArgs> OnStreamFailure { get; set; }
    }

    public class ConnectSuccessArgs
    {
        public string MetaJson { get; set; }
    }

    public class ConnectFailureArgs
    {
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
        /// <summary>Set to false to stop the retries.</summary>
        public bool Retry { get; set; }
    }

    public class StreamFailureArgs
    {
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
    }

    public class NotifyReceiveArgs
    {
        public string DataJson { get; set; }
    }

    public class ServerBindArgs
    {
    }

    public class SubscribeArgs
    {
        public SubscribeArgs(string channel)
        {
            Channel = channel;
        }

        public string Channel { get; }
        public string MetaJson { get; set; }
        public SingleAction<SubscribeSuccessArgs> OnSuccess { get; set; }
        public SingleAction<SubscribeFailureArgs> OnFailure { get; set; }
        public SingleAction<SubscribeReceiveArgs> OnReceive { get; set; }
    }

    public class SubscribeSuccessArgs
    {
    }

    public class SubscribeFailureArgs
    {
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
    }

    public class SubscribeReceiveArgs
    {
        public Client Client { get; set; }
        public string DataJson { get; set; }
    }

    public class UnsubscribeArgs
    {
        public UnsubscribeArgs(string channel)
        {
            Channel = channel;
        }

        public string Channel { get; }
        public SingleAction<UnsubscribeSuccessArgs> OnSuccess { get; set; }
        public SingleAction<UnsubscribeFailureArgs> OnFailure { get; set; }
    }

    public class UnsubscribeSuccessArgs
    {
    }

    public class UnsubscribeFailureArgs
    {
        public Exception Exception { get; set; }
    }

    public class Record
    {
        public Record(string key, string valueJson)
        {
            Key = key;
            ValueJson = valueJson;
        }

        public string Key { get; set; }
        public string ValueJson { get; set; }
    }

    public class BindArgs
    {
        public BindArgs(params Record[] records)
        {
            Records = records;
        }

        public Record[] Records { get; }
    }

    public class Publication
    {
        public string Channel { get; set; }
        public string MetaJson { get; set; }
        public string DataJson { get; set; }
        public bool Successful { get; set; }
        public string Error { get; set; }
    }
}
