using System.Text.Json.Serialization;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Infrastructure.DTO;

/// <summary>
/// The server list is read from data.server_collection. A missing "data" object leaves Data null.
/// </summary>
public class ServerDataWrapperDto
{
  [JsonPropertyName( "data" )]
  public ServerDataDto? Data { get; set; }
}

public class ServerDataDto
{
  [JsonPropertyName( "server_collection" )]
  public List<ServerDto>? ServerCollection { get; set; }
}

public class ServerDto
{
  [JsonPropertyName( "server_name" )]
  public string ServerName { get; set; } = string.Empty;

  [JsonPropertyName( "server_config" )]
  public string ServerConfig { get; set; } = string.Empty;

  [JsonPropertyName( "game_type" )]
  public string GameType { get; set; } = string.Empty;

  [JsonPropertyName( "is_active" )]
  public bool IsActive { get; set; }

  [JsonPropertyName( "port" )]
  public int Port { get; set; }

  [JsonPropertyName( "proxies" )]
  public List<ProxyDto>? Proxies { get; set; }

  [JsonPropertyName( "icon_color" )]
  public string IconColor { get; set; } = string.Empty;

  [JsonPropertyName( "patch_number" )]
  public int PatchNumber { get; set; }

  /// <summary>
  /// A proxy's id is its place in the list: the game client is started with that number.
  /// </summary>
  internal PrimalServer ToDomain()
    => new(ServerName, ServerConfig, GameType, IsActive, Port,
           ( Proxies ?? [ ] ).Select( ( p, i ) => new PrimalProxy { Location = p.Location, Address = p.Address, Id = (byte)i } ).ToArray(),
           IconColor, PatchNumber);
}
