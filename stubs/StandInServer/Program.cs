// Host program of the stand-in servers. Starts the signalling server and REST API stand-ins on
// loopback, prints their URLs, and reads commands from the console: "ping <channelPath>",
// "force <applicationId>", "quit".
// Usage: StandInServer [<signallingPort> [<apiPort>]]
using System;
using System.IO;
using System.Threading;

namespace NORRIRA.StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var signallingPort = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var signalling = new SignallingServer(signallingPort);
            signalling.OnPong += (channelPath, pingId) => Console.WriteLine($"Pong {pingId} from {channelPath}");
            signalling.Start();
            Console.WriteLine("Signalling stand-in: " + signalling.Url);
            var apiPort = args.Length > 1 ? int.Parse(args[1]) : 8091;
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "api.json");
            var api = new ApiServer(apiPort, dataFile, signalling.Url);
            api.Start();
            Console.WriteLine("REST API stand-in: " + api.Url);
            Console.WriteLine("Commands: ping <channelPath>, force <applicationId>, quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "ping" when words.Length == 2:
                            var pingId = Guid.NewGuid().ToString();
                            Console.WriteLine($"Ping {pingId} sent to {signalling.Ping(words[1], pingId)} subscriber(s) of {words[1]}");
                            break;
                        case "force" when words.Length == 2:
                            Console.WriteLine($"Forced unsubscribe pushed to {signalling.ForceUnsubscribe(words[1])} client(s) of {words[1]}");
                            break;
                        case "quit":
                            signalling.Stop();
                            api.Stop();
                            return;
                        default:
                            Console.WriteLine("Commands: ping <channelPath>, force <applicationId>, quit");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed: " + e.Message);
                }
            }
            // Without a console to read, the servers run until the process is stopped.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
