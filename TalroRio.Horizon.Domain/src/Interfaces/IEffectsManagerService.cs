/*
 * Contract for listing effect collections and switching them on or off, one at a time or all
 * together. Bulk calls return an int count. clientPath defaults to null, which is allowed by the
 * null-forgiving operator.
 */
using TalroRio.Horizon.Domain.ClientModels;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface IEffectsManagerService
{
    IReadOnlyList<EffectCollection> GetEffectCollections();
    Task<IReadOnlyList<EffectCollection>> GetEffectCollectionsAsync(string clientPath = null!);
    bool UpdateCollection(string collectionName, bool enabled, string clientPath = null!);
    int EnableAllCollections(string clientPath = null!);
    int DisableAllCollections(string clientPath = null!);
    int ResetAllCollections(string clientPath = null!);
}
