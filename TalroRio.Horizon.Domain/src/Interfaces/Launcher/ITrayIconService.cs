/*
 * Disposable tray icon contract: query support and visibility, show, hide and notify, and raise
 * events to open, exit or launch a Favorite.
 */
using TalroRio.Horizon.Domain.ClientModels;
using System;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher
{
    public interface ITrayIconService : IDisposable
    {
        bool IsSupported { get; }
        bool IsVisible { get; }
        void Show();
        void Hide();
        void ShowNotification(string title, string message);
        event Action OpenRequested;
        event Action ExitRequested;
        event Action<Favorite> FavoriteLaunchRequested;
    }
}
