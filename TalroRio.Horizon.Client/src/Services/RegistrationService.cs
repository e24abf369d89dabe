/*
 * Tracks whether the registration overlay is shown. When the overlay opens, it records the
 * selected server's name in lower case so the overlay can preselect that server. Listeners get
 * OverlayVisibilityChanged only when the value actually flips.
 */
using System;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Client.Services;

public class RegistrationService : IRegistrationService
{
    private readonly IStateService _stateService;
    private bool _isOverlayVisible;

    public event Action<bool>? OverlayVisibilityChanged;

    public string? PreselectedServerId { get; private set; }

    public RegistrationService(IStateService stateService)
    {
        _stateService = stateService;
    }

    public bool IsOverlayVisible
    {
        get => _isOverlayVisible;
        private set
        {
            // Because of this guard, repeated Show or Hide calls raise no duplicate events.
            if (_isOverlayVisible != value)
            {
                _isOverlayVisible = value;
                OverlayVisibilityChanged?.Invoke(value);
            }
        }
    }

    public void ShowRegistrationWindow()
    {
        // Capture the currently selected server before showing overlay
        var currentServer = _stateService.SelectedServer;
        // Null when no server is selected or the server has no name; a server named "Alpha"
        // becomes "alpha".
        PreselectedServerId = currentServer?.ServerName?.ToLowerInvariant();
        Console.WriteLine($"RegistrationService: Selected server = {currentServer?.ServerName ?? "null"}");
        Console.WriteLine($"RegistrationService: PreselectedServerId = {PreselectedServerId ?? "null"}");

        // Set after PreselectedServerId so handlers of the show event already see the new id.
        IsOverlayVisible = true;
    }

    public void HideRegistrationWindow()
    {
        IsOverlayVisible = false;
        // Cleared after the hide event fires, so a handler for that event still sees the old id.
        PreselectedServerId = null;
    }
}
