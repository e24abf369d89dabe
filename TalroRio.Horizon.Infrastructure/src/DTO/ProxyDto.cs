/*
 * Holds one proxy entry read from JSON as a "location" and an "address" string.
 */
using System.Text.Json.Serialization;

namespace TalroRio.Horizon.Infrastructure.DTO;

public class ProxyDto
{
  [JsonPropertyName( "location" )]
  public string Location { get; set; }

  [JsonPropertyName( "address" )]
  public string Address { get; set; }
}
