/*
 * Maps a category DTO to the domain PrimalCategory using its category and version strings.
 */
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Infrastructure.DTO;

internal static class CategoryMappingsExtensions
{
  internal static PrimalCategory ToDomain( this CategoryDto dto )
    => new(dto.Category, dto.Version);
}
