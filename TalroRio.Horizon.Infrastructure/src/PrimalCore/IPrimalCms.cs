using Refit;
using TalroRio.Horizon.Infrastructure.DTO;

namespace TalroRio.Horizon.Infrastructure.PrimalCore;

/// <summary>
/// The game portal's content API (CmsBaseUrl). Every reply is JSON wrapped in a "data" member;
/// the client is the one in Generated.cs.
/// </summary>
public interface IPrimalCms
{
  [Get( "/items/servers" )]
  Task<ServerDataWrapperDto> GetServersAsync( [Header( "Cache-Control" )] string cacheControl );

  [Get( "/items/news" )]
  Task<ServerNewsWrapperDto> FetchNewsAsync( [AliasAs( "sort" )] string sort,
                                             [AliasAs( "limit" )] int limit,
                                             [AliasAs( "filter[status]" )] string status );

  [Get( "/items/news" )]
  Task<ServerNewsWrapperDto> FetchFeaturedAsync( [AliasAs( "sort" )] string sort,
                                                 [AliasAs( "limit" )] int limit,
                                                 [AliasAs( "filter[status]" )] string status,
                                                 [AliasAs( "filter[type]" )] string type );

  [Get( "/items/server_events" )]
  Task<ServerEventsWrapperDto> GetServerEventsAsync();

  [Get( "/items/categories" )]
  Task<CategoryWrapperDto> FetchCategoryDataAsync();
}
