/*
 * Asks the deployment API whether a newer desktop build exists, downloads its installer and hands
 * over to it. Both requests get their URL from BuildUrl, based on the EnvironmentString setting,
 * and send the current API token as a bearer header. The server's latest version is compared with
 * the CurrentVersion setting through GetRawVersion, and the installer is saved into a fresh
 * temporary folder before RunUpdater starts it and shuts this app down.
 */
using NORRIRA.Desktop.XamarinForms;
using NORRIRA.Desktop.XamarinForms.Systems;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace NORRIRA.Desktop.WPF
{
    public class AppUpdateHelper
    {
        public static string GetCreateTemporaryDirectory()
        {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        public static string BuildUrl(Func<string, string> urlPart)
        {
            string environmentString = ConfigurationManager.AppSettings["EnvironmentString"];

            // The production environment gets no subdomain suffix: "Prod" becomes "prod" and then
            // "", giving devops.deployments, while "Dev" gives devopsdev; the callback still
            // receives the original-case string.
            string subDomain = environmentString.ToLower().Replace("prod", "");

            string url = $"https://devops{subDomain}.deployments.example/api/DeploymentResource/";

            url += urlPart(environmentString);
            return url;
        }

        public static async Task<bool> CheckIsAppUpdateAvailableAsync()
        {
            var latestVersionApiUrl = BuildUrl((environmentString) => $"ResourceLatestVersion?{ResourceName}&environment={environmentString}");
            var latestVersion = await APIHelper.Get<string>(latestVersionApiUrl, GetHeaders());
            var currentVersion = ConfigurationManager.AppSettings["CurrentVersion"];

            return IsOurVersionOutdated(currentVersion, latestVersion);
        }

        static string ResourceName
        {
            get
            {
                return "resourceName=windowsdesktopapp";
            }
        }
        public static async Task<string> DownloadUpdatesAsync()
        {
            //Resource?resourceName=windowsdesktopapp&environment=dev - for new updates, the Installer App

            var downloadUrl = BuildUrl((environmentString) => $"Resource?{ResourceName}&environment={environmentString}&version=latest");

            var installerAppFileName = ConfigurationManager.AppSettings["InstallerAppFileName"];

            // A new random folder for each download, so an installer from an earlier attempt is
            // not overwritten.
            var fileName = Path.Combine(GetCreateTemporaryDirectory(), installerAppFileName);

            using (var client = new WebClient())
            {
                await client.DownloadFileTaskAsync(downloadUrl, fileName);
            }

            // Reached only when the download itself did not throw; this FileNotFoundException is
            // the one DownloadUpdaterAndInstallAsync catches and shows to the user.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Was unable to download the updater at this time.");
            }

            return fileName;
        }

        public static void RunUpdater(string fileName)
        {
            Process.Start(fileName);

            // Shutdown is queued on the UI thread because the caller may be on a pool thread after
            // ConfigureAwait(false).
            ShutdownApplication();
        }

        static void ShutdownApplication()
        {
            Dispatch.ExecuteOnUIThread(() => Application.Current.Shutdown());
        }

        private static IEnumerable<KeyValuePair<string, string>> GetHeaders()
        {
            // An iterator, so the token is read when the headers are enumerated, not when
            // GetHeaders is called.
            yield return new KeyValuePair<string, string>("Authorization", $"Bearer {NorriraApiSystem.Instance.Token}");
        }
        /// <summary>
        /// compares version in format like 1.0-Beta, 2.0.3 and so on
        /// </summary>
        /// <param name="currentVersionString">The current app version string.</param>
        /// <param name="latestVersionString">The latest app version string.</param>
        /// <returns>True is user is outdated.</returns>
        public static bool IsOurVersionOutdated(string currentVersionString, string latestVersionString)
        {
            var currentVersion = GetRawVersion(currentVersionString);
            var latestVersion = GetRawVersion(latestVersionString);
            // An unparsable current version gives false, so no update is offered; an unparsable
            // latest version compares lower than any parsed one, also giving false.
            return ((currentVersion != null) && (currentVersion < latestVersion));
        }

        public static Version GetRawVersion(string version)
        {
            if (version == null)
                return null;

            if (version.Contains("-"))
            {
                // Keeps only the part before the first hyphen: "Ver: 2.0.3-Beta" becomes "Ver:
                // 2.0.3", and the header is then stripped to "2.0.3".
                version = version.Split('-')[0];
            }

            //Remove header
            version = version.Replace("Ver: ", "");

            // TryParse needs at least major and minor parts, so "2" alone leaves parsedVersion
            // null.
            Version.TryParse(version, out var parsedVersion);
            return parsedVersion;
        }

    }
}
