/*
 * Talks to the REST API and keeps the local login cache. The static Instance authenticates with
 * stored credentials, registers this machine as a device, fetches kiosks and visitor images, and
 * stores user name, encrypted password and device id as JSON under the user's application data
 * folder. Every call goes through RequestAsync, which sends a bearer-token request, logs the
 * response, and turns statuses of 400 and above into exceptions after at most one
 * re-authentication on 401. Initialize or LoadCache must run first, because Token, the credentials
 * and the device id live in Cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FM.IceLink;
using NORRIRA.Desktop.XamarinForms;
using NORRIRA.Desktop.XamarinForms.Models;
using NORRIRA.Desktop.XamarinForms.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace NORRIRA.Desktop.XamarinForms.Systems
{
    internal class NorriraApiSystem  : BindableModel
    {
        /// <summary>
        /// Created on first use of the type; Cache stays null until Initialize or LoadCache runs.
        /// </summary>
        public static NorriraApiSystem Instance { get; private set; } = new NorriraApiSystem();

        private int imgCounter = 1;
        private bool _isInitialized = false;

        /// <summary>
        /// The time of the last successful token fetch, shared across instances; MinValue means no
        /// token was fetched in this process, or the user logged out.
        /// </summary>
        static DateTime lastTokenAuthenticated = DateTime.MinValue;
        /// <summary>
        /// A token older than this many minutes counts as expired for IsAuthenticated, without
        /// asking the server.
        /// </summary>
        const int tokenRefreshMins = 120;

        #region Authentication Methods

        public async Task<bool> LoginAsync()
        {
            // IsBusy comes from BindableModel; this method only sets it, and _RequestAsync clears
            // it after each request.
            IsBusy = true;

            try
            {
                var isAuth = await AuthenticateAsync();
                if (!isAuth) return false;
                

                // Loads the resident data needed for the role check below; after a first
                // successful load, a later login reuses that data unless DeleteCache has reset the
                // factory.
                await DataFactory.InitializeInstanceAsync();
                

                // Contains is case-sensitive, so the role description must include the exact text
                // Resident; a missing Role or Description throws, and the catch turns that into
                // false.
                var isResident = DataFactory.Instance.Data.Resident.Role.Description.Contains("Resident");

                if (!isResident)
                {
                    // Clears the credentials and the token, but keeps the device id, before the
                    // login is rejected.
                    DeleteCache();
                    throw new Exception("User Not a Resident");
                }

                var registered = await RegisterDeviceAsync();
                if (!registered) return false;

                // The credentials are written to disk here only after authentication, the role
                // check and device registration have all succeeded.
                SaveCache();

                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including the non-resident exception above, is logged and
                // reported as false.
                LogHelper.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// True while a token exists and is younger than tokenRefreshMins; for example, a token
        /// fetched 119 minutes ago counts, and one fetched 121 minutes ago does not.
        /// </summary>
        public bool IsAuthenticated()
        {
            TimeSpan timeToWait = TimeSpan.FromMinutes(tokenRefreshMins);

            return !string.IsNullOrEmpty(this.Token) && DateTime.Now - lastTokenAuthenticated < timeToWait;
        }

        /// <summary>
        /// Reuses a current token; otherwise signs in again with the cached credentials.
        /// </summary>
        public async Task<bool> AuthenticateAsync()
        {
            if (IsAuthenticated()) return true;
            
            return await AuthenticateAsync(Cache.Username, Cache.Password);
        }

        public async Task<bool> AuthenticateAsync(string username, string password)
        {
            try
            {

                // Sent without the Authorization header. Any status of 400 or above throws inside
                // RequestAsync and ends as false below, and a status under 400 other than 200 also
                // gives false.
                var result = await RequestAsync("auth", Method.POST, new { UserName = username, Password = password }, null, null, false);
                if (result.StatusCode == HttpStatusCode.OK)
                

                {
                    // The body must be a flat JSON object of string values that holds
                    // access_token; a missing key throws and ends as false.
                    var responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Content);
                    this.Token = responseDictionary["access_token"];
                    lastTokenAuthenticated = DateTime.Now;

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Throws unless the text parses as an absolute http or https URI; for example, a relative
        /// path or an ftp link is rejected.
        /// </summary>
        internal static void EnsureProperlyFormattedHttpUrl(string url)
        {
            var isValidFormat = Uri.TryCreate(url, UriKind.Absolute, out var uriResult) &&
                        (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            if (!isValidFormat)
            {
                var errorMessage = $"URL: '{url}' is not a valid URL, so it cannot be called.";

                LogHelper.Error(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
        }

        /// <summary>
        /// Downloads the visitor image whose link the API returns and gives back the local file
        /// path. A status under 400 other than 200, or the body N/A, gives null, while statuses of
        /// 400 and above throw from RequestAsync.
        /// </summary>
        public async Task<string> GetVisitorImageAsync(string imageId)
        {
            var response = await RequestAsync("resident/access_image_url_from_key", Method.POST,
                new { ImageId = imageId }, null, null, true);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            var result = response.Content;

            // Compared before JSON decoding, so only a raw, unquoted N/A body matches.
            if (result == "N/A")
            {
                return null;
            }

            //the link comes as a JSON string
            result = JsonConvert.DeserializeObject<string>(result);

            // A link that is not an absolute http or https URL throws here, before any file is
            // deleted or written.
            EnsureProperlyFormattedHttpUrl(result);


            var imagesPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            imagesPath = Path.Combine(imagesPath, @"NORRIRA Systems\Images");

            Directory.CreateDirectory(imagesPath);
            // Each call deletes the file for the current number and writes the next one; for
            // example, the first call removes visitor1.jpg if present and saves visitor2.jpg, and
            // the next call removes visitor2.jpg and saves visitor3.jpg.
            var previousFile = Path.Combine(imagesPath, $"visitor{imgCounter}.jpg");
            if (File.Exists(previousFile)) File.Delete(previousFile);
            imgCounter++;
            var outPath = Path.Combine(imagesPath, $"visitor{imgCounter}.jpg");

            using (var client = new System.Net.WebClient())
            {
                // A failed download propagates to the caller after the previous file has been
                // deleted and the counter has advanced.
                await client.DownloadFileTaskAsync(result, outPath);
            }
            
            return outPath;
        }

        /// <summary>
        /// Posts this machine's details with the given device token; the public wrappers pass - to
        /// register and an empty string to unregister. It returns RestSharp's success flag, and any
        /// exception, including error statuses thrown by RequestAsync, gives false.
        /// </summary>
        private async Task<bool> RegisterDeviceAsync(string token)
        {
            try
            {
                // DeviceId comes from the cache, so Initialize must have set it; versionCode
                // carries the machine name.
                var payload = new
                {
                    DeviceId = this.Cache.DeviceId,
                    deviceToken = token,
                    deviceOS = "windows",
                    deviceType = "Desktop",
                    appVersion = Vars.VersionName,
                    versionOS = Environment.OSVersion.ToString(),
                    versionCode = Environment.MachineName
                };

                var response = await RequestAsync("resident/device", Method.POST, payload, null, null).ConfigureAwait(true);
                return response.IsSuccessful;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return false;
        }

        public async Task<bool> RegisterDeviceAsync()
        {
            return await RegisterDeviceAsync("-");
        }

        public async Task<bool> UnregisterDeviceAsync()
        {
            return await RegisterDeviceAsync(string.Empty).ConfigureAwait(true);
        }
        #endregion

        #region Base Methods

        /// <summary>
        /// Get the base API URL.
        /// </summary>
        public static string BaseUrl => Vars.BaseUrl;
        /// <summary>
        /// Null until LoadCache runs, and replaced as a whole by LoadCache and DeleteCache.
        /// </summary>
        public Cache Cache { get; private set; }
        /// <summary>
        /// Checks only that a token string exists, unlike IsAuthenticated, which also checks the
        /// token's age.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrWhiteSpace(Token);

        #endregion

        #region Kiosks
        public async Task<List<GetKioskModel>> GetBuildingKiosksAsync()
        {
            var result = await this.RequestAsync<GetKiosksModel>("resident/kiosks", Method.GET);


            // Null when the body does not deserialize; error statuses throw from RequestAsync
            // before this point.
            return result?.Data;
        }
        #endregion

        #region Initialization and Caching
        /// <summary>
        /// Runs once per process: it loads or creates the cache file and, when no device id is
        /// stored, assigns a new GUID and saves it at once so the same id is used on later runs.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized) return;
            _isInitialized = true;

            LoadCache();

            if (string.IsNullOrWhiteSpace(Cache.DeviceId))
            {
                Cache.DeviceId = Guid.NewGuid().ToString();
                SaveCache();
            }
        }

        /// <summary>
        /// The token lives only in the in-memory cache, since SaveCache does not copy it, so a new
        /// process must authenticate again; reading gives null before the cache exists, and setting
        /// needs the cache to exist.
        /// </summary>
        public string Token
        {
            get { return Cache?.Token; }
            set { Cache.Token = value; }
        }

        /// <summary>
        /// Needs the EnvironmentString app setting; PROD in any letter case gives no folder suffix,
        /// while a value such as QA appends -QA to the app folder name.
        /// </summary>
        static string CachePath
        {
            get
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var envString = System.Configuration.ConfigurationManager.AppSettings["EnvironmentString"];
                envString = envString.Equals("PROD", StringComparison.InvariantCultureIgnoreCase) ? "" : $"-{envString}";
                
                return Path.Combine(appDataPath, "NORRIRA Systems", $"NORRIRA Desktop App{envString}", Vars.CacheFileName);
            }
        }

        /// <summary>
        /// Deletes the file, then writes a fresh cache that keeps only the device id, so the
        /// machine keeps its identity while the credentials are dropped. It also resets the
        /// DataFactory guards so the next login reloads data, which requires DataFactory.Instance
        /// to exist.
        /// </summary>
        public void DeleteCache()
        {
            var currentDeviceId = Cache?.DeviceId;

            if (File.Exists(CachePath))
                File.Delete(CachePath);

            this.Cache = new Cache
            {
                DeviceId = currentDeviceId
            };
            SaveCache();

            Token = null;

            DataFactory.Instance.ResetInitialized();
        }

        public void LoadCache()
        {
            var wasLoaded = false;
            try
            {
                if (File.Exists(CachePath))
                {
                    var json = File.ReadAllText(CachePath);
                    this.Cache = JsonConvert.DeserializeObject<Cache>(json);
                    wasLoaded = true;
                    // The password is stored protected for the current user; a cache saved before
                    // that keeps its plain password until it is saved again.
                    if (Cache.Password != null)
                        Cache.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Cache.Password), null, DataProtectionScope.CurrentUser));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "Error loading cache");
            }

            // An error before deserialization finishes leads to a new empty cache written to disk;
            // an error while decrypting leaves the loaded cache in place, with its stored password
            // text unchanged.
            if (!wasLoaded)
            {
                this.Cache = new Cache();
                SaveCache();
            }
        }

        /// <summary>
        /// Writes only the user name, the password encrypted with Windows DPAPI for the current
        /// user and Base64-encoded, and the device id; errors are logged, not thrown.
        /// </summary>
        public void SaveCache()
        {
            try
            {
                var simplerCache = new Cache
                {
                    Username = Cache.Username,
                    Password = Cache.Password == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Cache.Password), null, DataProtectionScope.CurrentUser)),
                    DeviceId = Cache.DeviceId
                };

                var json = JsonConvert.SerializeObject(simplerCache);
                var cacheFile = new FileInfo(CachePath);
                var saveDir = cacheFile.DirectoryName;

                // The folder chain is created first because WriteAllText fails when the directory
                // does not exist.
                Directory.CreateDirectory(saveDir);
                File.WriteAllText(CachePath, json);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Log in to the systems and check to see if we should be using the application
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> LoginAsync(string username, string password)
        {
            // The credentials are held in memory first so AuthenticateAsync can read them;
            // LoginAsync writes them to disk only on success.
            Cache.Username = username;
            Cache.Password = password;

            return await LoginAsync();
        }

        /// <summary>
        /// Log out
        /// </summary>
        public void Logout()
        {
            // Clears the token and its timestamp in memory but keeps the stored credentials, so
            // AuthenticateAsync can sign in again without asking the user.
            Token = null;
            lastTokenAuthenticated = DateTime.MinValue;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Masks password values in formatted JSON; for example, "password": "secret" becomes
        /// "password": "********", and the pattern expects exactly one space after the colon.
        /// </summary>
        private string GetJsonStringForLogging(JObject json)
        {
            var result = json.ToString();
            result = Regex.Replace(result, "\"password\": \"\\S+\"", "\"password\": \"********\"");
            return result;
        }

        /// <summary>
        /// Each request gets a new client for the base URL, with 15000 millisecond request and
        /// read/write timeouts.
        /// </summary>
        private RestClient CreateClient() => new RestClient(BaseUrl) { Timeout = 15000, ReadWriteTimeout = 15000 };

        /// <summary>
        /// Returns default(T) when the body does not deserialize into T, while HTTP errors still
        /// throw from the inner call; accept is always passed as null.
        /// </summary>
        public async Task<T> RequestAsync<T>(string path, Method method, object dto = null, Action<RestRequest> buildRequest = null, bool authenticate = true)
        {
            var result = await RequestAsync(path, method, dto, buildRequest, null, authenticate);

            try
            {
                return JsonConvert.DeserializeObject<T>(result.Content);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return default(T);
        }

        public async Task<IRestResponse> RequestAsync(
            string path,
            Method method,
            object payload = null,
            Action<RestRequest> buildRequest = null,
            string accept = null,
            bool authenticate = true)
        {
            var result = await _RequestAsync(path, method, payload, buildRequest, accept, authenticate);

            var error = false;
            // Only statuses of 400 and above are errors. A 401 on a path other than auth retries
            // once if credentials and a token exist and the last token fetch is more than 30
            // minutes old; for example, a token fetched 45 minutes ago is refreshed and the
            // request repeated, and one fetched 10 minutes ago throws at once.
            if ((int)result.StatusCode >= 400)
            {
                error = true;

                if (result.StatusCode == HttpStatusCode.Unauthorized
                    && path != "auth"
                    && !string.IsNullOrWhiteSpace(Cache?.Username)
                    && !string.IsNullOrWhiteSpace(Cache?.Password)
                    && (!string.IsNullOrWhiteSpace(this.Token)))
                {
                    var timeToWait = TimeSpan.FromMinutes(30);
                    if (DateTime.Now - lastTokenAuthenticated > timeToWait)
                    {
                        // A successful re-authentication sets a new timestamp, so the repeated
                        // request cannot trigger another refresh within 30 minutes, and the
                        // recursion stops after one level.
                        var isRefreshed = await AuthenticateAsync(Cache.Username, Cache.Password);
                        if (isRefreshed)
                        {
                            error = false;
                            result =
                                await RequestAsync(path, method, payload, buildRequest, accept, authenticate);
                        }
                        else
                        {
                            error = true;
                        }
                    }
                }
            }

            // A 401 becomes UnauthorizedAccessException and any other error status a plain
            // Exception; both messages name the path.
            if (error)
            {
                if (result.StatusCode == HttpStatusCode.Unauthorized)
                    throw new UnauthorizedAccessException($"API {result.StatusCode} response. Url: {path}");
                throw new Exception($"API {result.StatusCode} response. Url: {path}");
            }

            return result;
        }

        /// <summary>
        /// Builds and sends one request. It adds the bearer header when authenticate is true and
        /// lets buildRequest adjust the request before the JSON body and Accept header are added.
        /// It then logs the elapsed seconds and the status. Any exception is logged and replaced by
        /// a generic exception naming the path.
        /// </summary>
        private async Task<IRestResponse> _RequestAsync(string path,
            Method method,
            object payload,
            Action<RestRequest> buildRequest,
            string accept, 
            bool authenticate)
        {
            IsBusy = true;
            try
            {
                LogHelper.Info($"Request: [/{path}] {method} {path}");
                var client = CreateClient();

                var request = new RestRequest(path, method);
                if (authenticate)
                    request.AddHeader("Authorization", $"Bearer {Token}");

                buildRequest?.Invoke(request);

                if (payload != null)
                    request.AddJsonBody(payload);

                if (accept != null)
                    request.AddHeader("Accept", accept);

                Stopwatch watch = new Stopwatch();
                watch.Start();


                try
                {
                    var result = await client.ExecuteTaskAsync(request);
                    // The auth response carries the access token, so its body is replaced by stars
                    // in the log; other bodies are re-indented when they parse as JSON.
                    var content = path == "auth" ? "********" : ParseAsJson(result.Content);

                    LogHelper.Info($"[{watch.Elapsed.TotalSeconds}s/{client.BaseUrl}] {request.Method} {path} result " +
                                    $"({result.StatusCode}):\r\n{content}\r\n");

                    IsBusy = false;
                    return result;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex, "Exception while executing task");
                }
                finally
                {
                    watch.Stop();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "Exception while executing task");
            }
            IsBusy = false;

            throw new Exception($"API request failed. Url: {path}");
        }

        /// <summary>
        /// Re-indents a JSON body for logging; empty, whitespace-only or non-JSON text comes back
        /// unchanged.
        /// </summary>
        private string ParseAsJson(string source)
        {
            if (!string.IsNullOrWhiteSpace(source))
            {
                try
                {
                    source = JsonConvert.SerializeObject(JsonConvert.DeserializeObject(source),
                        Newtonsoft.Json.Formatting.Indented);
                }
                catch
                {
                    // ignore
                }
            }

            return source;
        }
        #endregion
    }
}
