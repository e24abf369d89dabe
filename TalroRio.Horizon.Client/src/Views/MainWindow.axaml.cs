using System;
using System.Linq;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Client.ViewModels.Client.Favorites;
using TalroRio.Horizon.Client.ViewModels.Main;
using TalroRio.Horizon.Client.ViewModels.Settings;
using TalroRio.Horizon.Client.ViewModels.Setup;
using TalroRio.Horizon.Client.ViewModels.Tutorial;
using TalroRio.Horizon.Client.Views.Components;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Client.Views;

/// <summary>
/// The launcher's window: the main view with the tutorial, first-start and registration overlays
/// above it and the two toast hosts (bottom-right and "CenterDown") on top. Closing it hides it to
/// the tray while Minimize To Tray is on.
/// </summary>
public partial class MainWindow : Window
{
    private readonly ILauncherSettingsService? _settings = App.Services?.GetService<ILauncherSettingsService>();
    private readonly ITrayIconService? _tray = App.Services?.GetService<ITrayIconService>();
    private TutorialGuideViewModel? _tutorial;

    public MainWindow()
    {
        InitializeComponent();
        FirstStartup.DataContext = App.Services?.GetService<FirstStartupViewModel>();

        if (_settings != null)
        {
            ApplyResolution(_settings.Settings);
            _settings.SettingsChanged += s => Avalonia.Threading.Dispatcher.UIThread.Post(() => ApplyResolution(s));
        }

        if (_tray != null)
        {
            _tray.OpenRequested += () => Avalonia.Threading.Dispatcher.UIThread.Post(ForceRestoreFromTray);
            _tray.ExitRequested += () => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.TryShutdown());
            _tray.FavoriteLaunchRequested += favorite => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                ForceRestoreFromTray();
                App.Services?.GetService<ClientFavoritesViewModel>()?.FavoriteItems
                    .FirstOrDefault(f => f.Id == favorite.Id)?.SelectCommand.Execute().Subscribe();
            });
        }

        if (App.Services?.GetService<RegistrationService>() is { } registration)
        {
            registration.OverlayVisibilityChanged += visible => Avalonia.Threading.Dispatcher.UIThread.Post(() => RegisterOverlay.IsVisible = visible);
            RegisterOverlay.CloseRequested += (_, _) =>
            {
                RegisterOverlay.Cleanup();
                registration.HideRegistrationWindow();
            };
            RegisterOverlay.SaveAccountRequested += async (_, c) =>
            {
                var accounts = App.Services?.GetService<IAccountService>();
                if (accounts != null)
                    await accounts.SaveAccountAsync(new LoginInfo
                    {
                        Username = c.Username, Key = c.Password, ServerId = c.ServerId ?? "", ServerName = c.ServerName ?? "",
                        SaveUsername = true, SavePassword = true
                    });
            };
        }

        TutorialCard.Completed += (_, e) => (e.Action switch
        {
            TutorialNavigationAction.Next => _tutorial?.NextCommand,
            TutorialNavigationAction.Previous => _tutorial?.PreviousCommand,
            _ => _tutorial?.SkipCommand
        })?.Execute().Subscribe();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        _tutorial = (DataContext as MainViewModel)?.TutorialGuideViewModel;
        _tutorial?.WhenAnyValue(t => t.CurrentStep, t => t.CurrentStepIndex)
            .Where(s => s.Item1 != null)
            .Subscribe(s => Avalonia.Threading.Dispatcher.UIThread.Post(() => ShowStep(s.Item1!, s.Item2)));
    }

    /// <summary>
    /// Shows the window again after it was hidden to the tray or minimised, and brings it to the front.
    /// </summary>
    public void ForceRestoreFromTray()
    {
        Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        _tray?.Hide();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Only the user's own close hides to the tray; Exit and application shutdown close for real.
        if (!e.IsProgrammatic && e.CloseReason == WindowCloseReason.WindowClosing
            && _settings?.Settings.MinimizeToTray == true && _tray?.IsSupported == true)
        {
            e.Cancel = true;
            Hide();
            _tray.Show();
        }
        base.OnClosing(e);
    }

    private void ApplyResolution(LauncherSettings settings)
    {
        var options = LauncherSettingsViewModel.ResolutionOptions;
        var option = options[Math.Clamp(settings.WindowResolutionIndex, 0, options.Count - 1)];
        Width = option.Width;
        Height = option.Height;
    }

    /// <summary>
    /// Fills the step card, rings the step's target control with the spotlight and sets the card
    /// beside the target on the step's preferred side (centred when there is no target).
    /// </summary>
    private void ShowStep(TutorialStep step, int index)
    {
        TutorialCard.SetStep(step, index, _tutorial!.TotalSteps);
        var target = string.IsNullOrEmpty(step.TargetElementName) ? null : this.GetVisualDescendants().OfType<Control>()
            .FirstOrDefault(c => (c.Name == step.TargetElementName || Equals(c.Tag, step.TargetElementName)) && c.IsEffectivelyVisible);
        var r = target?.TranslatePoint(default, this) is { } p ? new Rect(p, target.Bounds.Size) : default;
        _tutorial.UpdateSpotlightBounds(r);

        TutorialCard.Measure(Size.Infinity);
        var size = TutorialCard.DesiredSize;
        var (x, y) = target == null || step.PreferredPosition == TutorialCardPosition.CenterScreen
            ? ((Bounds.Width - size.Width) / 2, (Bounds.Height - size.Height) / 2)
            : step.PreferredPosition switch
            {
                TutorialCardPosition.Above => (r.X, r.Y - size.Height - 12),
                TutorialCardPosition.TopLeft => (r.X - size.Width - 12, r.Y - size.Height - 12),
                TutorialCardPosition.Left => (r.X - size.Width - 12, r.Y),
                TutorialCardPosition.Right => (r.Right + 12, r.Y),
                _ => (r.X, r.Bottom + 12)
            };
        // With no room above its target (Above, TopLeft) the card goes below it where it fits.
        if (target != null && y < 0 && r.Bottom + 12 + size.Height <= Bounds.Height) y = r.Bottom + 12;
        Canvas.SetLeft(TutorialCard, Math.Clamp(x, 0, Math.Max(0, Bounds.Width - size.Width)));
        Canvas.SetTop(TutorialCard, Math.Clamp(y, 0, Math.Max(0, Bounds.Height - size.Height)));
        TutorialCard.FocusNextButton();
    }
}
