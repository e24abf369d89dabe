using System.Collections.Generic;
using TalroRio.Horizon.Domain.Enums;

namespace TalroRio.Horizon.Domain.Interfaces.Effects
{
    /// <summary>
    /// Raw collection data from an effects file
    /// </summary>
    public record EffectCollectionData(
        string Name,
        List<string> Effects,
        EffectCategory Category,
        string? ParentCollectionName = null,
        bool IsIndependent = false
    )
    {
        /// <summary>
        /// Gets whether this collection is a subset of another collection (has a parent)
        /// </summary>
        public bool IsSubset => ParentCollectionName != null;
    }
}
