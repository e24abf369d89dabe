/*
 * Manages one system tray icon whose context menu offers Open, one item per favorite, and Exit.
 * Clicks are surfaced as events for the host to act on. Show builds the icon and installs it on
 * the current Avalonia application, and Hide uninstalls and disposes it. Menu rebuilds and Dispose
 * share _lock with both. Changes to the favorites collection post a menu rebuild to the UI thread
 * while the icon is shown. On Windows it can also pop up a balloon notification by running a
 * temporary PowerShell script.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Client.Services;

public class TrayIconService : ITrayIconService, IDisposable
{
    private readonly ILoggingService _logger;
    private readonly IStateService _stateService;
    /// <summary>
    /// Guards _trayIcon, _isVisible and _disposed across Show, Hide, RebuildContextMenu and the
    /// start of Dispose.
    /// </summary>
    private readonly object _lock = new();

    private TrayIcon? _trayIcon;
    private bool _isVisible;
    private bool _disposed;

    /// <summary>
    /// The service only raises these events; opening the window, exiting and launching a favorite
    /// are left to subscribers.
    /// </summary>
    public event Action? OpenRequested;
    public event Action? ExitRequested;
    public event Action<Favorite>? FavoriteLaunchRequested;

    public bool IsSupported { get; }
    public bool IsVisible => _isVisible;

    /// <summary>
    /// Tray support is decided once, here. The favorites subscription made here is removed only in
    /// Dispose, and until then the collection's event keeps a reference to this service.
    /// </summary>
    public TrayIconService(ILoggingService logger, IStateService stateService)
    {
        _logger = logger;
        _stateService = stateService;
        IsSupported = CheckTraySupport();

        _logger.LogInfo("TRAY", $"Tray icon support: {IsSupported}");

        // Subscribe to favorites collection changes to rebuild context menu
        _stateService.Favorites.CollectionChanged += OnFavoritesCollectionChanged;
    }

    /// <summary>
    /// May run on any thread, so the rebuild is posted to the UI thread. This unlocked check is
    /// repeated under the lock in RebuildContextMenu, in case Hide runs before the posted work.
    /// </summary>
    private void OnFavoritesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_isVisible && _trayIcon != null)
        {
            // Rebuild context menu on UI thread
            Avalonia.Threading.Dispatcher.UIThread.Post(() => RebuildContextMenu());
        }
    }

    /// <summary>
    /// XDG_CURRENT_DESKTOP only affects logging: a GNOME value adds a warning, and every Linux path
    /// returns true.
    /// </summary>
    private bool CheckTraySupport()
    {
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) return true;
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX)) return true;
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            var desktop = Environment.GetEnvironmentVariable("XDG_CURRENT_DESKTOP");
            _logger.LogDebug("TRAY", $"Linux desktop environment: {desktop ?? "unknown"}");
            if (!string.IsNullOrEmpty(desktop))
            {
                var d = desktop.ToLowerInvariant();
                if (d.Contains("kde") || d.Contains("xfce") || d.Contains("mate") ||
                    d.Contains("cinnamon") || d.Contains("lxqt") || d.Contains("budgie"))
                    return true;
                if (d.Contains("gnome"))
                {
                    _logger.LogWarning("TRAY", "GNOME detected - tray icon may require AppIndicator extension");
                    return true;
                }
            }
            return true;
        }
        return false;
    }

    public void Show()
    {
        lock (_lock)
        {
            if (_disposed || !IsSupported)
            {
                _logger.LogWarning("TRAY", "Cannot show tray icon - disposed or not supported");
                return;
            }
            // A second Show while the icon is shown does nothing, so at most one icon is installed
            // at a time.
            if (_isVisible && _trayIcon != null)
            {
                _logger.LogDebug("TRAY", "Tray icon already visible");
                return;
            }
            try
            {
                _trayIcon = CreateTrayIcon();
                // _isVisible is set only once the icon is installed on an existing Application. If
                // creation returned null or no Application exists yet, a later Show tries again.
                if (_trayIcon != null && Avalonia.Application.Current is { } app)
                {
                    // SetIcons replaces the application's whole tray collection with one holding
                    // just this icon.
                    var icons = new TrayIcons { _trayIcon };
                    TrayIcon.SetIcons(app, icons);
                    _isVisible = true;
                    _logger.LogInfo("TRAY", "Tray icon shown");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("TRAY", $"Failed to show tray icon: {ex.Message}", ex);
            }
        }
    }

    public void Hide()
    {
        lock (_lock)
        {
            if (!_isVisible || _trayIcon == null)
            {
                _logger.LogDebug("TRAY", $"Hide() called but already hidden (isVisible={_isVisible}, trayIcon={(_trayIcon != null ? "exists" : "null")})");
                return;
            }
            _logger.LogDebug("TRAY", "Hide() starting disposal");
            try
            {
                // Remove the TrayIcon from Application's collection first
                if (Avalonia.Application.Current is { } app)
                {
                    // Installs an empty collection so the application no longer refers to the icon
                    // that is about to be disposed.
                    TrayIcon.SetIcons(app, new TrayIcons());
                    _logger.LogDebug("TRAY", "Cleared tray icons from application");
                }
                // If disposal throws, the catch leaves _trayIcon and _isVisible set, so Hide can
                // be called again.
                _trayIcon.Dispose();
                _trayIcon = null;
                _isVisible = false;
                _logger.LogInfo("TRAY", "Tray icon hidden");
            }
            catch (Exception ex)
            {
                _logger.LogError("TRAY", $"Failed to hide tray icon: {ex.Message}", ex);
            }
        }
    }

    /// <summary>
    /// Returns null only if building the icon or its menu throws. A failure to load the icon asset
    /// is logged, and the icon is still returned without an image.
    /// </summary>
    private TrayIcon? CreateTrayIcon()
    {
        try
        {
            var icon = new TrayIcon
            {
                ToolTipText = "TalroRio",
                IsVisible = true
            };

            try
            {
                using var s = AssetLoader.Open(new Uri("avares://TalroRio.Horizon.Client/Assets/fire_emblem_simple-32x32.ico"));
                icon.Icon = new WindowIcon(s);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("TRAY", $"Failed to load tray icon: {ex.Message}");
            }

            icon.Menu = BuildContextMenu();
            // Clicking the icon itself raises OpenRequested, the same as the Open menu item.
            icon.Clicked += (_, _) => OpenRequested?.Invoke();
            return icon;
        }
        catch (Exception ex)
        {
            _logger.LogError("TRAY", $"Failed to create tray icon: {ex.Message}", ex);
            return null;
        }
    }

    /// <summary>
    /// Builds the menu in this order: Open, then a separator with one item per favorite when any
    /// exist, then a separator and Exit. A favorite with server "Alpha" and username "bob" reads
    /// "Alpha - bob", and one without a username reads just "Alpha".
    /// </summary>
    private NativeMenu BuildContextMenu()
    {
        var menu = new NativeMenu();

        // Open
        var openItem = new NativeMenuItem("Open TalroRio");
        openItem.Click += (_, _) => OpenRequested?.Invoke();
        menu.Add(openItem);

        // Favorites section
        var favorites = _stateService.Favorites;
        if (favorites.Count > 0)
        {
            menu.Add(new NativeMenuItemSeparator());
            foreach (var fav in favorites)
            {
                var displayName = string.IsNullOrEmpty(fav.AccountUsername)
                    ? fav.ServerName
                    : $"{fav.ServerName} - {fav.AccountUsername}";
                var favItem = new NativeMenuItem(displayName);
                // The handler captures this Favorite object, so a click passes along the instance
                // that was in the collection when the menu was built.
                favItem.Click += (_, _) => FavoriteLaunchRequested?.Invoke(fav);
                menu.Add(favItem);
            }
        }

        // Exit
        menu.Add(new NativeMenuItemSeparator());
        var exitItem = new NativeMenuItem("Exit");
        exitItem.Click += (_, _) => ExitRequested?.Invoke();
        menu.Add(exitItem);

        return menu;
    }

    /// <summary>
    /// Replaces the whole menu rather than editing it. Does nothing if the icon was hidden after
    /// the rebuild was posted.
    /// </summary>
    private void RebuildContextMenu()
    {
        lock (_lock)
        {
            if (_trayIcon == null || !_isVisible) return;
            try
            {
                _trayIcon.Menu = BuildContextMenu();
                _logger.LogDebug("TRAY", $"Rebuilt context menu with {_stateService.Favorites.Count} favorites");
            }
            catch (Exception ex)
            {
                _logger.LogError("TRAY", $"Failed to rebuild context menu: {ex.Message}", ex);
            }
        }
    }

    /// <summary>
    /// Shows nothing on platforms other than Windows. Errors while writing or starting the script
    /// are logged as warnings rather than thrown.
    /// </summary>
    public void ShowNotification(string title, string message)
    {
        if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) return;
        try
        {
            ShowWindowsToastNotification(title, message);
        }
        catch (Exception ex)
        {
            _logger.LogWarning("TRAY", $"Failed to show notification: {ex.Message}");
        }
    }

    private void ShowWindowsToastNotification(string title, string message)
    {
        // Use balloon tip from a hidden PowerShell script.
        // Escape single quotes for PowerShell string literals.
        var safeTitle = title.Replace("'", "''");
        var safeMessage = message.Replace("'", "''");
        // A GUID in the file name gives each notification its own script. The script deletes
        // itself in its finally block, even when showing the balloon fails.
        var scriptPath = Path.Combine(Path.GetTempPath(), $"PrimalNotify_{Guid.NewGuid():N}.ps1");
        var script =
            "\n" +
            $"try {{" + "\n" +
            $"    Add-Type -AssemblyName System.Windows.Forms" + "\n" +
            $"    Add-Type -AssemblyName System.Drawing" + "\n" +
            $"    $n = New-Object System.Windows.Forms.NotifyIcon" + "\n" +
            $"    $n.Icon = [System.Drawing.SystemIcons]::Information" + "\n" +
            $"    $n.Visible = $true" + "\n" +
            $"    $n.ShowBalloonTip(5000, '{safeTitle}', '{safeMessage}', 'Info')" + "\n" +
            $"    Start-Sleep -Seconds 6" + "\n" +
            $"    $n.Dispose()" + "\n" +
            $"}} finally {{" + "\n" +
            $"    Remove-Item -Path '{scriptPath.Replace("'", "''")}' -Force -ErrorAction SilentlyContinue" + "\n" +
            $"}}" + "\n";

        File.WriteAllText(scriptPath, script);
        // The call does not wait for PowerShell. The script shows the balloon for 5000 ms, then
        // sleeps 6 seconds before disposing its NotifyIcon and deleting itself.
        Process.Start(new ProcessStartInfo
        {
            FileName = "powershell",
            Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"{scriptPath}\"",
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        });
        _logger.LogInfo("TRAY", "Windows balloon notification sent");
    }

    /// <summary>
    /// Setting _disposed under the lock makes any later Dispose a no-op and makes Show refuse from
    /// then on. The icon itself is removed through Hide.
    /// </summary>
    public void Dispose()
    {
        lock (_lock)
        {
            if (_disposed)
            {
                _logger.LogDebug("TRAY", "Dispose() called but already disposed");
                return;
            }
            _logger.LogDebug("TRAY", "Dispose() starting");
            _disposed = true;
        }
        // Unsubscribing drops the collection's reference to this service and stops further menu
        // rebuilds from being posted.
        _stateService.Favorites.CollectionChanged -= OnFavoritesCollectionChanged;
        Hide();
        GC.SuppressFinalize(this);
        _logger.LogDebug("TRAY", "Dispose() completed");
    }
}
