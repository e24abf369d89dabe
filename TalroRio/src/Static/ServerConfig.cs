namespace TalroRio.Static
{
    // ServerConfig.json beside the launcher (Settings.GetServerConfig).
    public class ServerConfig
    {
        // The remote version XML that Settings.GetRemotes reads.
        public string? RemoteServerUrl { get; set; }

        // The login server the news posts come from (Settings.Address).
        public string? Address { get; set; }
    }
}
