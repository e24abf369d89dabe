/*
 * Carries one news entry and the list wrapping it; with no JSON name attributes, which JSON names
 * bind here depends on the serializer's naming policy.
 */
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Infrastructure.DTO;

public class ServerNewsWrapperDto
{
  public NewsDto[] Data { get; set; } = [ ];
}

public class NewsDto
{
  public int        Id             { get; set; }
  public string?    Status         { get; set; }
  public string?    Title          { get; set; }
  /// <summary>
  /// Type stays a raw string here and is turned into NewsType only during mapping.
  /// </summary>
  public string?    Type           { get; set; }
  public string?    Body           { get; set; }
  public string?    CommitHash     { get; set; }
  public string?    Author         { get; set; }
  public DateTime   Date           { get; set; }
  public string?    DiscordMessage { get; set; }
  public string?    Image          { get; set; }
}
