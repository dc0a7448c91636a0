// Stand-in for the IceLink media engine (FM.IceLink), which no registry serves: streams, the peer
// connection and ICE servers. No connection is made here, and the ICE server test reaches nothing.
using System;

namespace FM.IceLink
{
    public abstract class Stream
    {
    }

    public class AudioStream : Stream
    {
        public AudioStream(object[] outputs, object[] inputs)
        {
        }
    }

    public class VideoStream : Stream
    {
        public VideoStream(object[] outputs, object[] inputs)
        {
        }

        /// <summary>
        /// Never raised: no frame is sent.
        /// </summary>
        public event Action1<VideoFrame> OnRaiseFrame
        {
            add { }
            remove { }
        }
    }

    public enum MultiplexPolicy
    {
        Required
    }

    public enum ConnectionState
    {
        Connected,
        Closing,
        Closed,
        Failing,
        Failed
    }

    public class Error
    {
        public int ErrorCode { get; }
        public Exception Exception { get; }
    }

    public class Connection
    {
        public Connection(Stream[] streams)
        {
        }

        public int DeadStreamTimeout { get; set; }
        public IceServer[] IceServers { get; set; }
        public MultiplexPolicy MultiplexPolicy { get; set; }
        public ConnectionState State { get; }
        public Error Error { get; }

        /// <summary>
        /// Never raised.
        /// </summary>
        public event Action1<Connection> OnStateChange
        {
            add { }
            remove { }
        }
    }

    public class IceServer
    {
        public IceServer(string url) : this(url, null, null)
        {
        }

        public IceServer(string url, string username, string password)
        {
            Url = url;
            Username = username;
            Password = password;
        }

        public string Url { get; }
        public string Username { get; }
        public string Password { get; }

        /// <summary>
        /// The host in the URL: "turn:example.com:3478?transport=udp" gives "example.com"; a bare
        /// host is returned as it is.
        /// </summary>
        public string Host
        {
            get
            {
                var parts = Url.Split('?')[0].Split(':');
                return parts.Length > 1 ? parts[1] : parts[0];
            }
        }
    }

    public class Candidate
    {
    }

    public class IceServerTestResult
    {
        public Candidate[] RelayedCandidates { get; } = new Candidate[0];
    }

    public class IceServerTest
    {
        public IceServerTest(IceServer server)
        {
        }

        /// <summary>
        /// Reaches no server: resolves with no relayed candidates.
        /// </summary>
        public Future<IceServerTestResult> Run() => PromiseBase<IceServerTestResult>.ResolveNow(new IceServerTestResult());
    }
}
