using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Application.Services.SettingsServices.ShadowServices;

/// <summary>
/// Application-layer orchestrator for ShadowsPak management.
/// Delegates the actual ZIP/file operations to the Infrastructure
/// service and exposes richer data (names, preview paths) back to
/// the ViewModel layer.
/// </summary>
public class ShadowManagerService : IShadowManagerService
{
    private readonly IShadowFileService _shadowFileService;
    private readonly IStateService _stateService;
    /// <summary>
    /// Maps shadow name to extracted preview path, case-insensitively; it is built once per
    /// instance and cleared only by Cleanup, so it also keeps the client it was first built for.
    /// </summary>
    private Dictionary<string, string>? _extractedShadowsCache;

    /// <summary>
    /// Creates a new ShadowManagerService.
    /// </summary>
    /// <param name="shadowFileService">The infrastructure ShadowsPak extraction / swap service.</param>
    /// <param name="stateService">Resolves the active selected client path.</param>
    public ShadowManagerService(IShadowFileService shadowFileService, IStateService stateService)
    {
        _shadowFileService = shadowFileService ?? throw new ArgumentNullException(nameof(shadowFileService));
        _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
    }
    
    /// <inheritdoc />
    public IReadOnlyList<ShadowInfo> GetShadowsList(string? clientPath = null)
    {
        // Resolve the client path from state if not directly supplied
        if (string.IsNullOrEmpty(clientPath))
        {
            var selectedClient = _stateService.SelectedClient;
            if (selectedClient?.ClientPath is null)
                return Array.Empty<ShadowInfo>();

            clientPath = selectedClient.ClientPath;
        }

        try
        {
            // Build the preview cache once - this extracts all ZIPs to temp ONCE
            // Subsequent calls reuse the cache, making the dropdown instant
            if (_extractedShadowsCache is null)
            {
                // Built from whichever client path the first call uses; later calls for another
                // client reuse it unless Cleanup runs in between.
                var cache = _shadowFileService.ExtractAllShadowsToTemp(clientPath);
                _extractedShadowsCache = new Dictionary<string, string>(cache, StringComparer.OrdinalIgnoreCase);
            }
            
            var zips = _shadowFileService.GetAvailableShadowZips(clientPath).ToArray();
            var shadows = new List<ShadowInfo>(zips.Length);

            foreach (var zipPath in zips)
            {
                var shadowName = Path.GetFileNameWithoutExtension(zipPath);
                
                // Get the cached extracted path
                if (!_extractedShadowsCache.TryGetValue(shadowName, out var previewPath))
                {
                    // If not cached (shouldn't happen), extract it now
                    try
                    {
                        previewPath = _shadowFileService.ExtractShadowToTemp(zipPath);
                        _extractedShadowsCache[shadowName] = previewPath;
                    }
                    catch
                    {
                        // Skip shadows that fail to extract
                        continue;
                    }
                }
                
                var isActive = _shadowFileService.IsActiveShadow(clientPath, zipPath);
                // Use an absolute file URI for the preview
                var previewUri = new Uri(previewPath, UriKind.Absolute).AbsoluteUri;
                
                shadows.Add(new ShadowInfo
                {
                    Name = shadowName,
                    PreviewPath = previewUri,
                    IsActive = isActive,
                });
            }

            // "OG" sorts first because true orders before false under OrderByDescending; the rest
            // follow alphabetically ignoring case.
            return shadows
                .OrderByDescending(s => s.DisplayName.Equals("OG", StringComparison.OrdinalIgnoreCase))
                .ThenBy(s => s.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch
        {
            // Return empty list on failure so the UI degrades gracefully
            return Array.Empty<ShadowInfo>();
        }
    }
    
    /// <inheritdoc />
    public bool ApplyShadow(string shadowName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(shadowName);

        var selectedClient = _stateService.SelectedClient;
        if (selectedClient?.ClientPath is null)
            return false;

        try
        {
            // The name is matched against zip file names without extension, ignoring case,
            // mirroring how GetShadowsList builds names.
            var zipPath = _shadowFileService
                .GetAvailableShadowZips(selectedClient.ClientPath)
                .FirstOrDefault(z => Path.GetFileNameWithoutExtension(z)
                    .Equals(shadowName, StringComparison.OrdinalIgnoreCase));

            if (zipPath is null)
                return false;

            // Always applies to the selected client, even if the list was built for a different
            // clientPath.
            return _shadowFileService.ApplyShadow(selectedClient.ClientPath, zipPath);
        }
        catch
        {
            return false;
        }
    }
    
    /// <inheritdoc />
    public void Cleanup()
    {
        // Clean up temporary extracted shadow files
        _shadowFileService.CleanupTempShadows();
        
        // Clear the preview cache
        _extractedShadowsCache = null;
    }
}
