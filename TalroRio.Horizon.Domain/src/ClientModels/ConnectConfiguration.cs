/*
 * Models a JSON connect file as a server count plus any number of freely named server entries, and
 * separately describes a single server's icon, name, DNS host and port.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TalroRio.Horizon.Domain.ClientModels;

public class ConnectConfiguration
{
    [JsonPropertyName("ServerCount")]
    public int ServerCount { get; set; }

    /// <summary>
    /// System.Text.Json puts every JSON property other than ServerCount here as JsonElement values
    /// rather than ServerInfo objects, and nothing checks this count against ServerCount.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, object> Servers { get; set; } = new();
}

public class ServerInfo
{
    [JsonPropertyName("Icon")]
    public int Icon { get; set; }

    [JsonPropertyName("Name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("Dns")]
    public string Dns { get; set; } = string.Empty;

    [JsonPropertyName("Port")]
    public int Port { get; set; }
}
