/*
 * Holds app-wide settings: the Vars shortcuts read through the static Config object, so replacing
 * Vars.Config, as App does after reading config.json, changes what BaseUrl, Camera and Mic return.
 */
using System;
using System.Configuration;
using NORRIRA.Desktop.XamarinForms.Systems;
using Newtonsoft.Json.Linq;

namespace NORRIRA.Desktop.XamarinForms
{
    public static class Vars
    {
        public const string CacheFileName = "mvidesktop.json";

        public static string BaseUrl => Config.BaseUrl;

        public static string Camera => Config.Camera;
        public static string Mic => Config.Mic;

        #region Stuff we shouldn't change...

        public static string AssemblyVersion => System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

        /// <summary>
        /// The indexer returns null when app settings have no CurrentVersion key.
        /// </summary>
        public static string VersionName => ConfigurationManager.AppSettings["CurrentVersion"];

        /// <summary>
        /// Starts with defaults so the shortcuts work before any config file is loaded.
        /// </summary>
        public static Config Config { get; set; } = new Config();

        #endregion

    }

    /// <summary>
    /// Mutable Global Variables
    /// </summary>
    public class Config
    {
        #region General

        public string BaseUrl { get; set; } = "https://api-stage.example/";

        #endregion

        #region WebRTC Settings

        /// <summary>
        /// Empty by default, and the shortcuts return the empty string unchanged.
        /// </summary>
        public string Camera { get; set; } = "";
        public string Mic { get; set; } = "";

        #endregion
    }
}
