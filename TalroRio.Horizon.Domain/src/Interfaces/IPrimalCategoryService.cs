/*
 * Lists all categories, or finds one by file version and returns null when there is none.
 */
using TalroRio.Horizon.Domain.ServerModels;
namespace TalroRio.Horizon.Domain.Interfaces;

public interface IPrimalCategoryService
{
    Task<List<PrimalCategory>> GetAllCategoriesAsync();
    Task<PrimalCategory?> GetCategoryByFileVersionAsync(string fileVersion);
}
