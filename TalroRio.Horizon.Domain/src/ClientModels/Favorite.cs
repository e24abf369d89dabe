using System;
using System.Text.Json.Serialization;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a favorited client configuration that can be launched directly.
/// </summary>
public class Favorite
{
    /// <summary>
    /// Gets or sets the unique identifier for this favorite.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the server name where this client is located.
    /// </summary>
    public string ServerName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the client key (directory name) for this configuration.
    /// </summary>
    public string ClientKey { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the original client name.
    /// </summary>
    public string ClientName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the custom display name for this favorite.
    /// If null, the effective display name will be generated automatically.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the account username to automatically use when launching.
    /// </summary>
    public string? AccountUsername { get; set; }

    /// <summary>
    /// Gets or sets the account server ID (GUID) to automatically use when launching.
    /// </summary>
    public string? AccountServerId { get; set; }

    /// <summary>
    /// Gets or sets the display order of this favorite.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets the icon color key based on the client's game type (e.g., "Classic", "Modern", "Unknown").
    /// </summary>
    public string? IconColor { get; set; }

    /// <summary>
    /// Gets the effective display name, using the custom name if set, otherwise generating automatically.
    /// </summary>
    [JsonIgnore]
    public string EffectiveDisplayName => 
        DisplayName ?? GenerateDisplayName();

    /// <summary>
    /// Generates the default display name for the favorite.
    /// </summary>
    /// <returns>The generated display name.</returns>
    private string GenerateDisplayName()
    {
        // IsNullOrEmpty lets an empty username fall back to the bare client name instead of an
        // empty pair of parentheses.
        if (!string.IsNullOrEmpty(AccountUsername))
        {
            // For example, ClientName "Alpha" and AccountUsername "bob" give "Alpha (bob)".
            return $"{ClientName} ({AccountUsername})";
        }
        return ClientName;
    }
}
