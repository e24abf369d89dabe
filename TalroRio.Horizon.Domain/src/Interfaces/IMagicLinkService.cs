using System;
using System.Threading.Tasks;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Cross-platform service for processing Primal Magic WOW links.
/// </summary>
public interface IMagicLinkService
{
    /// <summary>
    /// Processes a WOW link URL.
    /// </summary>
    /// <param name="url">The WOW link URL (e.g., primal://&lt;token&gt;)</param>
    /// <returns>True if processed successfully</returns>
    Task<bool> ProcessMagicLinkAsync(string url);

    /// <summary>
    /// Event raised when a WOW link has been processed.
    /// </summary>
    event Action<bool> OnMagicLinkProcessed;
}
