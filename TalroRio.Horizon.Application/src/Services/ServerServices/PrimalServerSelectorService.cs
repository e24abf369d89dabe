/*
 * Loads the server list into shared state, starts status monitoring and restores the last chosen
 * server. Each GetServerCollection call replaces state.Servers with the client's active servers
 * and sets SelectedServer to the match for the saved name, or else to the first server. Two flags
 * limit starting the monitor and attaching the save handler to the first call that gets a
 * non-empty list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.ServerServices;
class PrimalServerSelectorService : IPrimalServerSelectorService
{
    private readonly IPrimalServerClient _serverClient;
    private readonly IStateService _stateService;
    private readonly IServerStatusService _serverStatusService;
    private readonly ILauncherSettingsService _launcherSettings;
    private bool _statusServiceStarted;
    private bool _persistHooked;

    public PrimalServerSelectorService(
        IPrimalServerClient serverClient,
        IStateService stateService,
        IServerStatusService serverStatusService,
        ILauncherSettingsService launcherSettings)
    {
        _serverClient = serverClient;
        _stateService = stateService;
        _serverStatusService = serverStatusService;
        _launcherSettings = launcherSettings;
    }

    public async Task GetServerCollection()
    {
        var servers = await _serverClient.GetServersAsync();

        // An empty response leaves the current list, the selection and the monitoring untouched.
        if (servers.Count == 0)
        {
            return;
        }

        // Clear existing servers and add active ones
        _stateService.Servers.Clear();

        foreach (var server in servers.Where(s => s.IsActive))
        {
            _stateService.Servers.Add(server);
        }

        // Start continuous ping monitoring (also triggers the shared patch poll internally)
        if (!_statusServiceStarted)
        {
            _statusServiceStarted = true;
            _serverStatusService.Start();
        }

        // Restore the server the user picked before restarting the launcher.
        PrimalServer? rememberedSelection = null;
        var rememberedName = _launcherSettings.Settings.LastSelectedServerName;
        if (!string.IsNullOrEmpty(rememberedName))
        {
            // The match is ordinal and case-sensitive, so a saved name that is no longer among the
            // active servers gives null and falls through to the fallback below.
            rememberedSelection = _stateService.Servers
                .FirstOrDefault(s => string.Equals(s.ServerName, rememberedName, StringComparison.Ordinal));
        }

        // With no active servers, the selection becomes null.
        rememberedSelection ??= _stateService.Servers.FirstOrDefault();
        _stateService.SelectedServer = rememberedSelection;

        // After this, each selection change saves the server name, or null when the selection is
        // cleared, without awaiting the save.
        if (!_persistHooked)
        {
            _persistHooked = true;
            _stateService.ServerChanged += OnServerChangedPersist;
        }
    }

    /// <summary>Persists the user's server pick so the next launch reopens on it.</summary>
    private void OnServerChangedPersist(PrimalServer? server)
        => _ = _launcherSettings.SetLastSelectedServerNameAsync(server?.ServerName);
}
