using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIRA.Desktop.XamarinForms
{
    /// <summary>
    /// The API helper makes calling an API more straightforward and robust.
    /// Call any of the main functions (e.g. Post, Get, or Put) to run an API call.
    /// </summary>
    internal static class APIHelper
    {
        private static string _contentType = "application/json";
        private static Encoding _encoding = Encoding.UTF8;
        /// <summary>
        /// One client is shared by every call; it is created on first use and never disposed.
        /// </summary>
        private static HttpClient Client { get; set; }

        /// <summary> Basic constructor for a string content object from a JSON object with predefined
        /// values for encoding and content type. </summary>
        /// <param name="json">The JSON object to be contained by the request content.</param>
        /// <returns>A content object that can be sent as an http request.</returns>
        internal static HttpContent GetRequestContent(JObject json) =>
            new StringContent(json.ToString(), _encoding, _contentType);

        /// <summary>
        /// Returns default(T) instead of throwing when the call, the status check or the parsing
        /// fails, so callers must check for null or default.
        /// </summary>
        internal static async Task<T> Post<T>(string url, JObject json, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            return await CallApi<T>(url, () => new HttpRequestMessage(HttpMethod.Post, url) { Content = GetRequestContent(json) }, headers);
        }

        internal static async Task<T> Put<T>(string url, JObject json, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            return await CallApi<T>(url, () => new HttpRequestMessage(HttpMethod.Put, url) { Content = GetRequestContent(json) }, headers);
        }

        internal static async Task<T> Get<T>(string url, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            return await CallApi<T>(url, () => new HttpRequestMessage(HttpMethod.Get, url), headers);
        }

        /// <summary> Makes sure the URL being called is valid before it's called. </summary>
        /// <param name="url">Name of resource to get.</param>
        internal static void EnsureProperlyFormattedUrl(string url)
        {
            // Only absolute http or https URLs pass; a relative path such as "api/login" is
            // rejected here, so callers must pass the full address.
            bool isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out Uri urlResult) && (urlResult.Scheme == Uri.UriSchemeHttp || urlResult.Scheme == Uri.UriSchemeHttps);
            if (!isValidUrl)
            {
                string message = "URL: '" + url + "' is not a valid URL, so it cannot be called.";
                throw new InvalidOperationException(message);
            }
        }

        /// <summary> Performs API call. </summary>
        /// <returns>Object of type 'T' if conversion is successful and default otherwise.</returns>
        /// <param name="url">Relative or absolute URL of webpage to contact via API call.</param>
        /// <param name="function">Builds the request, which is sent after preparation of API call.</param>
        /// <param name="callerMember">Intended to catch name of the caller of the calling method.
        /// For passing, do not enter a value.</param>
        /// <typeparam name="T">Type of object to be returned.</typeparam>
        private static async Task<T> CallApi<T>(string url, Func<HttpRequestMessage> function, IEnumerable<KeyValuePair<string, string>> headers = null, [CallerMemberName] string callerMember = "")
        {
            // The caller's name becomes the logged verb, so a call from Post logs "POST"; a name
            // ending in Async has that suffix removed.
            string method = callerMember.ToUpper().Replace("ASYNC", "");
            try
            {
                // Verify url validity
                EnsureProperlyFormattedUrl(url);

                // Log what we're doing...
                LogHelper.Info("Running " + method + " for URL: " + url);

                // Headers go on this call's own request, so calls running at the same time each
                // send their own.
                var client = GetHttpClient();
                var request = function();

                if (headers != null)
                {
                    foreach (var pair in headers)
                    {
                        request.Headers.Add(pair.Key, pair.Value);
                    }
                }

                // Retreive api response packet...
                HttpResponseMessage apiResult = await client.SendAsync(request);

                // Only 2xx are considered success. Will throw if not successful.
                apiResult.EnsureSuccessStatusCode();

                // Get string result from content...
                string resultContent = apiResult.Content.ReadAsStringAsync().Result;

                // Handle string specially as a special case...
                if (typeof(T) == typeof(string))
                {
                    // The body is returned as-is when T is string, so it is never passed through
                    // the JSON parser.
                    return (T) ((object) resultContent);
                }

                // Convert json string to requested type...
                T result = default(T);
                try
                {
                    // A body that can't be parsed leaves result as default(T); the error text
                    // built below is logged, not thrown.
                    result = JsonConvert.DeserializeObject<T>(resultContent);
                }
                catch (Exception jsonEx)
                {
                    string errorMessage = string.Format("Could not parse result of API call to type '{0}'\r\nHere's the raw json:\r\n\r\n{1}\r\nInner Exception: {2}", typeof(T).FullName, resultContent, jsonEx);
                    LogHelper.Error(errorMessage);
                }

                return result;
            }
            catch (Exception ex)
            {
                // This catch also covers the URL check and non-2xx statuses, so all of them end up
                // as default(T) with two error log entries.
                string msg = "Called " + method + " at: " + url;

                LogHelper.Error(msg);
                LogHelper.Error(ex);

                return default(T);
            }
        }

        /// <summary>
        /// Every call clears the default headers, so headers set earlier by any caller are removed.
        /// </summary>
        private static HttpClient GetHttpClient()
        {
            if (Client == null)
            {
                Client = new HttpClient();
            }

            Client.DefaultRequestHeaders.Clear();
            return Client;
        }
    }
}
