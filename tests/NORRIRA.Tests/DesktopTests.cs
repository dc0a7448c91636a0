using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using NORRIRA.Desktop.WPF;
using NORRIRA.Desktop.XamarinForms;
using NORRIRA.Desktop.XamarinForms.Systems;
using NORRIRA.Desktop.XamarinForms.ViewModels;
using NORRIRA.StandIn;
using Xunit;

namespace NORRIRA.Tests
{
    /// <summary>
    /// Starts the REST API stand-in and points the desktop's API system at it, as the app does
    /// with a config.json naming BaseUrl.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        public const string User = "resident@example.com";
        public const string Password = "visitor-door-1";
        public const string WebsyncUrl = "http://127.0.0.1:8090/websync.ashx";
        /// <summary>
        /// Resolved from the test output directory, so the data folder, and the images folder
        /// beside it used by the visitor image test, must be copied there.
        /// </summary>
        public static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "api.json");
        public readonly ApiServer Api = new ApiServer(0, DataFile, WebsyncUrl);

        public ApiFixture()
        {
            Api.Start();
            LogHelper.SetUp(new StandardLogSanitizer());
            Vars.Config = new Config { BaseUrl = Api.Url };
            NorriraApiSystem.Instance.Initialize();
        }

        /// <summary>Logs in afresh, with the data loaded again.</summary>
        public static bool Login(string user = User, string password = Password)
        {
            // Logging out and resetting DataFactory drop the token and loaded data an earlier test
            // left behind, so the data is loaded again. Instance may still be null before the
            // first login. Result blocks until the login finishes.
            NorriraApiSystem.Instance.Logout();
            DataFactory.Instance?.ResetInitialized();
            return NorriraApiSystem.Instance.LoginAsync(user, password).Result;
        }

        public void Dispose() => Api.Stop();
    }

    /// <summary>
    /// xUnit builds one ApiFixture for every class in the "Api" collection and runs that
    /// collection's tests one at a time, which the shared singletons depend on.
    /// </summary>
    [CollectionDefinition("Api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }

    [Collection("Api")]
    public class DesktopTests
    {
        private readonly ApiFixture _fixture;
        private readonly NorriraApiSystem _api = NorriraApiSystem.Instance;

        public DesktopTests(ApiFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void LoginLoadsDataAndRegistersTheDevice()
        {
            Assert.True(ApiFixture.Login());

            var data = DataFactory.Instance.Data;
            Assert.False(string.IsNullOrEmpty(_api.Token));
            Assert.Equal(ApiFixture.WebsyncUrl, data.FrozenMountain.websync_url);
            Assert.Equal(new[] { "stun:127.0.0.1:3478", "turn:127.0.0.1:3478" }, data.FrozenMountain.IceServers.Select(s => s.Url));
            Assert.Equal("Ada", data.Resident.First_Name);
            Assert.Equal("101", data.Unit.Name);
            Assert.Equal("-", _fixture.Api.Devices[_api.Cache.DeviceId]);
        }

        [Fact]
        public void SavedCacheHoldsNoTokenNorPlainPasswordAndLogsInAgain()
        {
            Assert.True(ApiFixture.Login());
            // CachePath is a non-public static property reached by reflection, so renaming it
            // fails here only at run time.
            var cacheFile = (string)typeof(NorriraApiSystem).GetProperty("CachePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.DoesNotContain(ApiFixture.Password, File.ReadAllText(cacheFile));

            // Reloading the cache from disk shows what was saved: no token, but the username. The
            // parameterless LoginAsync must still log in from what the cache holds.
            _api.LoadCache();

            Assert.Null(_api.Token);
            Assert.Equal(ApiFixture.User, _api.Cache.Username);
            Assert.True(_api.LoginAsync().Result);
            Assert.False(string.IsNullOrEmpty(_api.Token));
        }

        [Fact]
        public void WrongPasswordOrNonResidentIsRefused()
        {
            // A wrong password must leave no token behind.
            Assert.False(ApiFixture.Login(password: "wrong"));
            Assert.True(string.IsNullOrEmpty(_api.Token));

            Assert.False(ApiFixture.Login("manager@example.com", "front-desk-1"));
            Assert.Null(_api.Cache.Username);
            Assert.Null(_api.Token);
        }

        [Fact]
        public void SignOutUnregistersTheDevice()
        {
            Assert.True(ApiFixture.Login());
            var deviceId = _api.Cache.DeviceId;

            Assert.True(_api.UnregisterDeviceAsync().Result);
            // DeleteCache clears the username but keeps the DeviceId, as the last assertion
            // expects.
            _api.DeleteCache();

            Assert.False(_fixture.Api.Devices.ContainsKey(deviceId));
            Assert.Null(_api.Cache.Username);
            Assert.Equal(deviceId, _api.Cache.DeviceId);
        }

        [Fact]
        public void KiosksAreListedAndSearchedByNameOrGuid()
        {
            Assert.True(ApiFixture.Login());
            var kiosks = new KiosksViewModel();
            // The view model loads the kiosks in the background, so this polls for at most 100 ×
            // 50 ms = 5 s. If they never arrive, FilteredKiosks is still null and the next line
            // fails.
            for (var i = 0; i < 100 && kiosks.FilteredKiosks == null; i++) Thread.Sleep(50);

            Assert.Equal(new[] { "Main Lobby", "Garage Door" }, kiosks.FilteredKiosks.Select(k => k.Name));
            // The search matches the name ("Garage") or part of the GUID ("k-0001"). "main" must
            // find nothing, so matching is expected to be case-sensitive.
            kiosks.SearchQuery = "Garage";
            Assert.Equal("k-0002-garage", kiosks.FilteredKiosks.Single().GUID);
            kiosks.SearchQuery = "k-0001";
            Assert.Equal("Main Lobby", kiosks.FilteredKiosks.Single().Name);
            kiosks.SearchQuery = "main";
            Assert.Empty(kiosks.FilteredKiosks);
        }

        [Fact]
        public async Task VisitorImageIsDownloadedForAKnownKeyOnly()
        {
            Assert.True(ApiFixture.Login());

            var path = await _api.GetVisitorImageAsync("visitor-key-1");

            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(ApiFixture.DataFile), "images", "visitor-1.png")), File.ReadAllBytes(path));
            // An unknown key gives null rather than a path.
            Assert.Null(await _api.GetVisitorImageAsync("unknown-key"));
        }

        [Fact]
        public async Task ApiCallsRunningTogetherEachSendTheirOwnHeaders()
        {
            Assert.True(ApiFixture.Login());
            var tokens = new[] { _api.Token, "not-a-token" };

            // A thousand calls run in parallel and alternate between the valid token (even i) and
            // an invalid one (odd i). Each call must send only the header it was given.
            var calls = Enumerable.Range(0, 1000).Select(i => Task.Run(() => APIHelper.Get<string>(_fixture.Api.Url + "resident/current",
                new[] { new KeyValuePair<string, string>("Authorization", "Bearer " + tokens[i % 2]) })));
            var answers = await Task.WhenAll(calls);

            // The index overload of Where splits the answers by parity. Even calls must get the
            // resident's data and odd calls must get null.
            Assert.All(answers.Where((a, i) => i % 2 == 0), a => Assert.Contains("Ada", a));
            Assert.All(answers.Where((a, i) => i % 2 == 1), Assert.Null);
        }
    }

    public class DesktopRulesTests
    {
        [Fact]
        public void LogSanitizerMasksSecretsToTheEndOfTheirLine()
        {
            var message = new StandardLogSanitizer().GetSanitizedLogMessage(
                "{\n  \"Password\": \"s3cret\",\n  \"access_token\": \"abc123\",\n  \"user\": \"ada\"\n}");

            Assert.DoesNotContain("s3cret", message);
            Assert.DoesNotContain("abc123", message);
            // The value is masked from its opening quote onward while the plain "user" field stays
            // unchanged.
            Assert.Contains("\"Password\": \"********", message);
            Assert.Contains("\"user\": \"ada\"", message);
        }

        [Theory]
        [InlineData("1.2.0-Beta", "1.10", true)]
        [InlineData("Ver: 2.0.3", "2.0.3", false)]
        [InlineData(null, "1.0", false)]
        [InlineData("1.0", "not a version", false)]
        public void UpdateIsOfferedOnlyForANewerVersion(string current, string latest, bool outdated)
        {
            Assert.Equal(outdated, AppUpdateHelper.IsOurVersionOutdated(current, latest));
        }
    }
}
