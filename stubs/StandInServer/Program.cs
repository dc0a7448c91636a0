// Host program of the stand-in servers. Starts the signalling server stand-in on loopback, prints
// its URL, and reads commands from the console: "ping <channelPath>", "force <applicationId>",
// "quit".
using System;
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
