using TalroRio.Horizon.Domain.ClientModels;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Service for managing shadow configurations in the Conquer client.
/// </summary>
public interface IShadowManagerService
{
    /// <summary>
    /// Gets the current shadows list from config.ini.
    /// </summary>
    /// <param name="clientPath">Optional client path.</param>
    /// <returns>Read-only list of shadow information.</returns>
    IReadOnlyList<ShadowInfo> GetShadowsList(string clientPath = null!);

    /// <summary>
    /// Applies a shadow configuration by name.
    /// </summary>
    /// <param name="shadowName">Name of the shadow to apply (e.g., "HighQuality", "None").</param>
    /// <returns>True if successful.</returns>
    bool ApplyShadow(string shadowName);

    /// <summary>
    /// Restores INI files to their original state.
    /// </summary>
    void Cleanup();
}
