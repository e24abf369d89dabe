/*
 * Holds the launcher's process-wide state in static fields and fills them from ServerConfig.json,
 * the remote version XML, the local Version.xml and the news endpoint. Most Get methods return
 * false when their source is missing and leave earlier values untouched. GetServerConfig runs at
 * startup; GetRemotes needs ServerConfig, and GetLocals needs ClientPath. The window then compares
 * the local and latest versions to choose between update, download and play. The UI thread and
 * background workers share these fields without locking.
 */
using Newtonsoft.Json;
using TalroRio.Core;
using TalroRio.Enums;
using TalroRio.Static;
using RestSharp;
using System;
using System.IO;
using System.Xml;

namespace TalroRio.Core
{
    class Settings
    {
        // Version Settings
        public static int LatestClientVersion;
        public static int LatestLauncherVersion;
        public static int LatestUpdaterVersion;
        
        /// <summary>
        /// Read by GetLocals from the local Version.xml. A missing node gives 0, because
        /// Convert.ToInt32 turns a null string into zero.
        /// </summary>
        public static int ClientVersion;
        public static int LauncherVersion;
        public static int UpdaterVersion;

        /// <summary>
        /// Describe the single patch step after the current version, taken from the remote XML.
        /// DownloadUpdate fetches PublicPatchAddress followed by NextClientVersion and ".7z".
        /// </summary>
        public static int NextClientVersion;
        public static string NextClientHash;
        public static long NextClientSize;
        public static int NextLauncherVersion;
        public static string NextLauncherHash;
        public static bool TestNextPatch;

        // Address
        public static string Address;
        /// <summary>
        /// Base URLs from the remote XML. The launcher and patch bases get a version number and .7z
        /// appended; for example, a patch base ending in "/" with NextClientVersion 12 gives
        /// ".../12.7z".
        /// </summary>
        public static string PublicClientAddress;
        public static string PublicLauncherAddress;
        public static string PublicPatchAddress;
        
        // Global
        public static bool Connected = true;
        /// <summary>
        /// Set in App_Startup from the working directory plus a trailing backslash, so file paths
        /// are built by plain concatenation.
        /// </summary>
        public static string ClientPath;
        /// <summary>
        /// Points at the Temp subfolder used by the current download. The matching install step
        /// reads it back, so it must not change between a download and its install.
        /// </summary>
        public static string DownloadPath;
        public static string PlaceholderText;
        public static string Password;
        /// <summary>
        /// When false, starting the game also exits the launcher; the Presist control toggles it.
        /// </summary>
        public static bool Presist;
        public static bool AutoUpdateLauncher;
        
        // Connection
        public static string PrimalUsername;
        public static string PrimalPassword;
        public static string AccountId;

        // News, Notes
        public static string[] Posts;
        public static string[] Notes;

        // MainWindow
        public static MainWindow MainWindow;

        /// <summary>
        /// Stays null when ServerConfig.json is absent, and GetRemotes dereferences it.
        /// </summary>
        public static ServerConfig ServerConfig;


        /// <summary>
        /// Returns false only when the fetch fails. A reachable server with missing nodes still
        /// returns true, with missing numbers set to 0 and missing strings set to null.
        /// </summary>
        public static bool GetRemotes()
        {
            Network.Get(ServerConfig.RemoteServerUrl, out var remoteVersionXml);
            if (remoteVersionXml == null) return false;

            LatestClientVersion = Convert.ToInt32(remoteVersionXml.DocumentElement?.SelectSingleNode("LatestGameVersion")?.InnerText);
            LatestLauncherVersion = Convert.ToInt32(remoteVersionXml.DocumentElement?.SelectSingleNode("LatestLauncherVersion")?.InnerText);
            LatestUpdaterVersion = Convert.ToInt32(remoteVersionXml.DocumentElement?.SelectSingleNode("LatestUpdaterVersion")?.InnerText);
            PublicClientAddress = remoteVersionXml.DocumentElement?.SelectSingleNode("PublicGameServer")?.InnerText;
            PublicLauncherAddress = remoteVersionXml.DocumentElement?.SelectSingleNode("PublicLauncherServer")?.InnerText;
            PublicPatchAddress = remoteVersionXml.DocumentElement?.SelectSingleNode("PublicPatchServer")?.InnerText;
            NextLauncherHash = remoteVersionXml.DocumentElement?.SelectSingleNode("LatestLauncherHash")?.InnerText;
            NextLauncherVersion = Convert.ToInt32(remoteVersionXml.DocumentElement?.SelectSingleNode("NextLauncherVersion")?.InnerText);
            NextClientVersion = Convert.ToInt32(remoteVersionXml.DocumentElement?.SelectSingleNode("NextGameVersion")?.InnerText);
            NextClientHash = remoteVersionXml.DocumentElement?.SelectSingleNode("LatestGameHash")?.InnerText;
            NextClientSize = Convert.ToInt64(remoteVersionXml.DocumentElement?.SelectSingleNode("LatestGameSize")?.InnerText);
            return true;
        }

        public static bool GetLocals()
        {
            var fi = new FileInfo(ClientPath +  "/Version.xml");
            if (!fi.Exists)
            {
                return false;
            }

            Security.RemoveSecurity(fi.FullName);

            var localVersionXml = new XmlDocument();
            // Malformed XML makes Load throw out of this method.
            localVersionXml.Load(fi.FullName);

            // Uses the same node names as the remote file, so the local and remote version numbers
            // compare field for field.
            ClientVersion = Convert.ToInt32(localVersionXml.DocumentElement?.SelectSingleNode("LatestGameVersion")?.InnerText);
            LauncherVersion = Convert.ToInt32(localVersionXml.DocumentElement?.SelectSingleNode("LatestLauncherVersion")?.InnerText);
            UpdaterVersion = Convert.ToInt32(localVersionXml.DocumentElement?.SelectSingleNode("LatestUpdaterVersion")?.InnerText);

            return true;
        }

        public static Boolean GetServerConfig() {
            // Read from the working directory, the same folder that App_Startup stores in
            // ClientPath.
            var fi = new FileInfo(Environment.CurrentDirectory + "/ServerConfig.json");
            if (!fi.Exists)
            {
                return false;
            }
            // Malformed JSON throws out of this method, which runs during application startup.
            ServerConfig = JsonConvert.DeserializeObject<ServerConfig>(File.ReadAllText(fi.FullName));
            return true;

        }

        public static bool GetNews()
        {
            // On failure Post supplies an error object that has no "posts" key, so the fallback
            // text below is used.
            Network.Post(Address + "/launcher/news.php",
                   new RestParameter[]
                   {
                       new RestParameter("token", PrimalUsername, ParameterType.RequestBody),
                       new RestParameter("id", AccountId, ParameterType.RequestBody),
                   }, out var json);

            // The posts arrive as one "|"-separated string; "a|b" gives two posts. A missing or
            // empty value gives the single built-in message.
            Posts = json != null && json.ContainsKey("posts") && ((string)json["posts"]).Length > 0
                ? ((string)json["posts"]).Split('|')
                : new[]
                {
                    "[12/05/18] - This launcher has not been updated since 5/12/18. Please wait for the next update." +
                    Environment.NewLine +
                    "If you are skilled in Network development, and experienced with the 2005 client, please contact Example Software and let us know if you would like to support this project." +
                    Environment.NewLine +
                    "In the meantime http://www.launcher-site-one.example and http://www.launcher-site-two.example still provide the original launchers as well as some much more up to date alternatives."
                };

            return true;
        }

        /// <summary>
        /// Notes are fixed to one "None" entry; nothing is fetched.
        /// </summary>
        public static bool GetNotes()
        {
            // Fill Notes
            Notes = new[]
            {
                "None"
            };

            return true;
        }

        /// <summary>
        /// When VersionP.xml exists in the working directory, its PublicServerIP replaces
        /// PublicClientAddress and launcher auto-update is switched on.
        /// </summary>
        public static bool GetOptions()
        {
            if (!File.Exists(Environment.CurrentDirectory + "/VersionP.xml"))
            {
                return false;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(Environment.CurrentDirectory + "/VersionP.xml");

            PublicClientAddress = xmlDoc.DocumentElement?.SelectSingleNode("PublicServerIP")?.InnerText;
            AutoUpdateLauncher = true;

            return true;
        }
    }
}
