using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a named collection/bundle of effects in the 3DEffect.ini
/// Collections are defined in the [Collection] section and group multiple effects together
/// </summary>
public class EffectCollection
{
    /// <summary>
    /// The collection name as defined in the left side of the Collection section
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Whether the collection is enabled (0=disabled, 1=enabled)
    /// </summary>
    public required bool IsEnabled { get; init; }

    /// <summary>
    /// List of effect section names referenced by this collection (cannot be modified)
    /// </summary>
    public required List<string> EffectSectionNames { get; init; }

    /// <summary>
    /// Number of non-empty effects in this collection
    /// </summary>
    public int EffectCount => EffectSectionNames.Count;

    /// <summary>
    /// Gets the name of the parent collection, or null if this collection has no parent
    /// </summary>
    public string? ParentCollectionName { get; init; }

    /// <summary>
    /// Gets whether this collection is a subset of another collection (has a parent).
    /// </summary>
    public bool IsSubset => ParentCollectionName != null;

    /// <summary>
    /// Gets or sets whether this collection's displayed name is blocked due to a collision
    /// </summary>
    public bool IsBlocked { get; set; }
    
    /// <summary>
    /// Whether this collection is independent (created without a base, not inheriting from another collection)
    /// </summary>
    public bool IsIndependent { get; init; }

    /// <summary>
    /// The detected category for this collection based on contained effects.
    /// </summary>
    public Enums.EffectCategory Category { get; init; } = Enums.EffectCategory.Other;
}
