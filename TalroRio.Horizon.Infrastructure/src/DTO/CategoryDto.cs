/*
 * Holds the JSON shape of a category listing: a "data" object carrying an id and a list of
 * entries, each a category name and a file version string.
 */
using System.Text.Json.Serialization;

namespace TalroRio.Horizon.Infrastructure.DTO;

public class CategoryWrapperDto
{
  [JsonPropertyName( "data" )]
  public CategoryDataDto Data { get; set; } = null!;
}

public class CategoryDataDto
{
  [JsonPropertyName( "id" )]
  public int Id { get; set; }

  [JsonPropertyName( "categories" )]
  public List<CategoryDto> Categories { get; set; } = [ ];
}

public class CategoryDto
{
  [JsonPropertyName( "category" )]
  public string Category { get; set; } = string.Empty;

  /// <summary>
  /// The JSON name "fileversion" binds to Version, which the mapping passes on as the second
  /// argument of PrimalCategory.
  /// </summary>
  [JsonPropertyName( "fileversion" )]
  public string Version { get; set; } = string.Empty;
}
