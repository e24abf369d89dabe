/*
 * Serves category data from the server client: either the whole list or the first category whose
 * Version exactly equals the given file version. Each call fetches the list again, and nothing is
 * cached.
 */
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Software;

public class CategoryService : IPrimalCategoryService
{
    private IPrimalServerClient _client;

    public CategoryService(IPrimalServerClient client)
    {
        _client = client;
    }

    public async Task<List<PrimalCategory>?> GetAllCategoriesAsync() => await _client.GetCategoriesAsync();

    public async Task<PrimalCategory?> GetCategoryByFileVersionAsync(string fileVersion) => (await _client.GetCategoriesAsync()).FirstOrDefault(c => c.Version == fileVersion);
}
