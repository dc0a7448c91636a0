// Stand-in for HockeyApp's HockeyClient (crash reporting). Plain, no network: no crash is kept,
// so none is sent.
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public class HockeyClient
    {
        public static HockeyClient Current { get; } = new HockeyClient();

        public void Configure(string appIdentifier)
        {
        }

        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            return Task.FromResult(false);
        }
    }
}
