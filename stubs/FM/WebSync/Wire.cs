// Stand-in for the FM.WebSync transport: one JSON message a line over a loopback TCP link, shared
// by the client stand-in and the signalling server stand-in.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace FM.WebSync
{
    internal class Message
    {
        public string Op { get; set; }
        public int Id { get; set; }
        public string Channel { get; set; }
        public string MetaJson { get; set; }
        public string DataJson { get; set; }
        public bool Successful { get; set; }
        public string Error { get; set; }
        public Guid ClientId { get; set; }
        public Record[] Records { get; set; }
    }

    internal class Wire : IDisposable
    {
        private readonly TcpClient _tcp;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        private readonly object _writeLock = new object();

        internal Wire(TcpClient tcp)
        {
            _tcp = tcp;
            var stream = tcp.GetStream();
            _reader = new StreamReader(stream, new UTF8Encoding(false));
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        /// <summary>
        /// Opens a link to the host and port of the given URL; the path is not used.
        /// </summary>
        internal static Wire Open(string url, int timeout)
        {
            var uri = new Uri(url);
            var tcp = new TcpClient();
            bool connected;
            try
            {
                connected = tcp.ConnectAsync(uri.Host, uri.Port).Wait(timeout);
            }
            catch (AggregateException e)
            {
                tcp.Close();
                throw e.InnerException ?? e;
            }
            if (!connected)
            {
                tcp.Close();
                throw new TimeoutException("No answer from " + uri.Authority + " in " + timeout + " ms");
            }
            tcp.ReceiveTimeout = timeout;
            return new Wire(tcp);
        }

        /// <summary>Waits for messages without a time limit from now on.</summary>
        internal void KeepOpen() => _tcp.ReceiveTimeout = 0;

        internal void Send(Message message)
        {
            var line = JsonConvert.SerializeObject(message);
            lock (_writeLock)
            {
                _writer.WriteLine(line);
            }
        }

        /// <summary>Returns null once the other end has closed the link.</summary>
        internal Message Receive()
        {
            var line = _reader.ReadLine();
            return line == null ? null : JsonConvert.DeserializeObject<Message>(line);
        }

        public void Dispose() => _tcp.Close();
    }
}
