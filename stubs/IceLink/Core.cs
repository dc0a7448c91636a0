// Stand-in for the IceLink media engine (FM.IceLink), which no registry serves: the licence key, the
// log and the JSON helper.
using System;

namespace FM.IceLink
{
    /// <summary>
    /// Keeps the key it is given. The stand-in holds no licence: local media never starts, whatever
    /// the key.
    /// </summary>
    public static class License
    {
        internal static string Key { get; private set; }

        public static void SetKey(string key) => Key = key;
    }

    /// <summary>
    /// Writes through the FM log.
    /// </summary>
    public static class Log
    {
        public static void Warn(string message, Exception ex = null) => FM.Log.Warn(message, ex);
    }

    public static class JsonSerializer
    {
        public static string SerializeString(string value) => Newtonsoft.Json.JsonConvert.ToString(value);
    }
}
