// Stand-in for the NORRIRA REST API: the routes that the desktop app calls, answered from
// data/api.json (residents with their passwords, units, kiosks, ICE servers, visitor images).
// A bearer token handed out by "auth" is required on every other route but the images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORRIRA.StandIn
{
    public class ApiServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private readonly string _dataFolder;
        private readonly string _websyncUrl;
        private readonly Dictionary<string, JObject> _tokens = new Dictionary<string, JObject>();

        /// <summary>
        /// Serves the data file on the port (0 picks a free one); websync_url answers the given
        /// signalling URL.
        /// </summary>
        public ApiServer(int port, string dataFile, string websyncUrl)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _dataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            _websyncUrl = websyncUrl;
        }

        public string Url { get; }

        /// <summary>Device ids with their registered device tokens.</summary>
        public Dictionary<string, string> Devices { get; } = new Dictionary<string, string>();

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Serve(context));
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Close();

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var payload = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            try
            {
                if (path.StartsWith("images/"))
                {
                    Image(context.Response, path.Substring("images/".Length));
                    return;
                }
                if (path == "auth" && request.HttpMethod == "POST")
                {
                    Auth(context.Response, payload);
                    return;
                }

                JObject resident;
                var token = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
                lock (_tokens) _tokens.TryGetValue(token, out resident);
                if (resident == null)
                {
                    Answer(context.Response, HttpStatusCode.Unauthorized, "{\"message\":\"Unauthorized\"}");
                    return;
                }

                switch (request.HttpMethod + " " + path)
                {
                    case "GET resident/current":
                        Answer(context.Response, new JObject { ["Data"] = resident["resident"] });
                        break;
                    case "GET resident/current/unit":
                        Answer(context.Response, new JObject { ["Data"] = resident["unit"] });
                        break;
                    case "GET resident/kiosks":
                        Answer(context.Response, new JObject { ["Data"] = _data["kiosks"] });
                        break;
                    case "GET admin/frozen_mountain_endpoints":
                        Answer(context.Response, new JObject
                        {
                            ["data"] = new JObject { ["websync_url"] = _websyncUrl, ["ice_servers"] = _data["ice_servers"] }
                        });
                        break;
                    case "POST resident/device":
                        RegisterDevice(context.Response, payload);
                        break;
                    case "POST resident/access_image_url_from_key":
                        var file = (string)_data["images"][(string)payload["ImageId"] ?? ""];
                        // The URL goes out as a JSON string.
                        Answer(context.Response, HttpStatusCode.OK,
                            file == null ? "N/A" : JsonConvert.ToString(Url + "images/" + file));
                        break;
                    default:
                        Answer(context.Response, HttpStatusCode.NotFound, "{\"message\":\"Not found\"}");
                        break;
                }
            }
            catch (Exception e)
            {
                Answer(context.Response, HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(new { message = e.Message }));
            }
        }

        private void Auth(HttpListenerResponse response, JObject payload)
        {
            var resident = _data["residents"].Cast<JObject>().FirstOrDefault(r =>
                string.Equals((string)r["resident"]["Username"], (string)payload["UserName"], StringComparison.OrdinalIgnoreCase) &&
                (string)r["password"] == (string)payload["Password"]);
            if (resident == null)
            {
                Answer(response, HttpStatusCode.Unauthorized, "{\"message\":\"Bad user name or password\"}");
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            lock (_tokens) _tokens[token] = resident;
            Answer(response, new JObject { ["access_token"] = token, ["token_type"] = "bearer" });
        }

        /// <summary>An empty device token unregisters the device.</summary>
        private void RegisterDevice(HttpListenerResponse response, JObject payload)
        {
            var deviceId = (string)payload["DeviceId"];
            var deviceToken = (string)payload["deviceToken"];
            if (string.IsNullOrEmpty(deviceId))
            {
                Answer(response, HttpStatusCode.BadRequest, "{\"message\":\"DeviceId is required\"}");
                return;
            }
            lock (Devices)
            {
                if (string.IsNullOrEmpty(deviceToken)) Devices.Remove(deviceId);
                else Devices[deviceId] = deviceToken;
            }
            Answer(response, new JObject { ["DeviceId"] = deviceId, ["registered"] = !string.IsNullOrEmpty(deviceToken) });
        }

        private void Image(HttpListenerResponse response, string name)
        {
            var file = Path.Combine(_dataFolder, "images", Path.GetFileName(name));
            if (!File.Exists(file))
            {
                Answer(response, HttpStatusCode.NotFound, "{\"message\":\"Not found\"}");
                return;
            }
            var bytes = File.ReadAllBytes(file);
            response.ContentType = "image/png";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void Answer(HttpListenerResponse response, JObject json) =>
            Answer(response, HttpStatusCode.OK, json.ToString(Formatting.None));

        private static void Answer(HttpListenerResponse response, HttpStatusCode status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = (int)status;
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
