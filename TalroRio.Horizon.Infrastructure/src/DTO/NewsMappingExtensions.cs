/*
 * Maps a news DTO to PrimalNews in constructor order; DiscordMessage is not carried over.
 */
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Infrastructure.DTO;

internal static class NewsMappingExtensions
{
  internal static PrimalNews ToDomain( this NewsDto dto ) =>
      new(
          dto.Id,
          dto.Status,
          dto.Title,
          dto.Body,
          Enum.TryParse<NewsType>( dto.Type, out var t ) ? t : NewsType.unknown,
          dto.CommitHash,
          dto.Author,
          dto.Date,
          dto.Image
      );
}
