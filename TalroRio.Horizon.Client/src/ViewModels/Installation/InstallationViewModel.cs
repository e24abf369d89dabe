/*
 * Runs client installations requested through InstallClientCommand and shows their progress in
 * bound properties and toasts. Each running install is kept in a dictionary keyed by client name,
 * ignoring case, so several can run at once while a second request for the same name is refused
 * with a warning. Progress reports are observed on the main thread. A report tagged with a running
 * install's name drives that install's toast; any other report updates ProgressText,
 * ProgressPercentage and IsProgressVisible. Each install owns a cancellation source that the
 * toast's cancel button triggers, and the install is removed once CheckAndInstallAsync finishes by
 * any route.
 */
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using ReactiveUI;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;

namespace TalroRio.Horizon.Client.ViewModels.Installation;

public class InstallationViewModel : ViewModelBase
{
    /// <summary>
    /// Per-install state: the source whose token is passed to the install, the name used both as
    /// dictionary key and in toasts, and a flag so a tagged "cancelled" report shows its toast at
    /// most once.
    /// </summary>
    private class InstallationContext
    {
        public required CancellationTokenSource CancellationSource { get; init; }
        public required string ClientName { get; init; }
        public bool CancellationToastShown { get; set; }
    }

    /// <summary>
    /// Compared with OrdinalIgnoreCase, so "Alpha" and "alpha" count as the same install and as the
    /// same progress tag.
    /// </summary>
    private readonly ConcurrentDictionary<string, InstallationContext> _activeInstallations = new(StringComparer.OrdinalIgnoreCase);
    private readonly IPrimalSoftwareService _softwareService;
    private readonly IProgressService _progressService;
    private readonly IToastService _toastService;
    private readonly IStateService _stateService;

    /// <summary>
    /// Has no backing field, so InstallClientAsync raises its change by hand after each add and
    /// remove.
    /// </summary>
    public bool IsInstalling => !_activeInstallations.IsEmpty;

    private string _progressText = string.Empty;
    public string ProgressText
    {
        get => _progressText;
        set => this.RaiseAndSetIfChanged(ref _progressText, value);
    }

    private float _progressPercentage;
    public float ProgressPercentage
    {
        get => _progressPercentage;
        set => this.RaiseAndSetIfChanged(ref _progressPercentage, value);
    }

    private bool _isProgressVisible;
    public bool IsProgressVisible
    {
        get => _isProgressVisible;
        set => this.RaiseAndSetIfChanged(ref _isProgressVisible, value);
    }

    public event Action<string, string>? InstallationCompleted;
    public ReactiveCommand<string, Unit> InstallClientCommand { get; }

    public InstallationViewModel(
        IPrimalSoftwareService softwareService,
        IProgressService progressService,
        IToastService toastService,
        IStateService stateService)
    {
        _softwareService = softwareService;
        _progressService = progressService;
        _toastService = toastService;
        _stateService = stateService;

        // Reports are moved to the main thread before they touch bound properties or toasts. The
        // subscription is put in Disposables so it ends with the view model.
        IDisposable progressSubscription = _progressService.ProgressUpdates
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(HandleProgressUpdate);

        Disposables.Add(progressSubscription);

        // The command can run only while a server is selected; InstallClientAsync checks again and
        // throws if none is.
        InstallClientCommand = ReactiveCommand.CreateFromTask<string>(
            InstallClientAsync,
            this.WhenAnyValue(x => x._stateService.SelectedServer)
                .Select(server => server is not null));
    }

    private void HandleProgressUpdate(ProgressInfo progress)
    {
        try
        {
            // Skip updates that are for Launcher only operations (separate from client installs)
            if (progress.Operation.Contains("Launcher", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string? tag = progress.Tag;

            // Handle tagged progress from parallel installations
            if (!string.IsNullOrEmpty(tag) && _activeInstallations.TryGetValue(tag, out InstallationContext? ctx))
            {
                HandleTaggedProgress(ctx, progress);
                return;
            }

            // Fallback: legacy single-install path
            ProgressText = progress.Operation;
            ProgressPercentage = progress.PercentComplete;
            // Hidden at exactly 0 and at 100 or more, so a finished report hides the bar.
            IsProgressVisible = progress.PercentComplete > 0f && progress.PercentComplete < 100f;

            // Update persistent toast progress if there is an active installation
            if (progress.PercentComplete >= 0f && progress.PercentComplete < 100f && _toastService.HasActiveInstallationProgress())
            {
                InstallationProgress installProgress = MapToInstallationProgress(progress);
                string clientName = ExtractClientNameFromProgress(progress.Operation);
                _toastService.UpdateInstallationProgress(clientName, installProgress);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"InstallationViewModel: Error handling progress update: {ex.Message}");
        }
    }

    /// <summary>
    /// Any report whose operation contains "cancelled" stops here and feeds no progress. The catch
    /// in InstallClientAsync shows its own cancelled toast, which this flag does not track.
    /// </summary>
    private void HandleTaggedProgress(InstallationContext ctx, ProgressInfo progress)
    {
        // Detect cancel/abort status from operation name
        if (progress.Operation.Contains("cancelled", StringComparison.OrdinalIgnoreCase))
        {
            if (!ctx.CancellationToastShown)
            {
                ctx.CancellationToastShown = true;
                _toastService.ShowCancelledToast("Cancelled", $"Installation of {ctx.ClientName} was cancelled");
            }
            return;
        }

        // Reports at 100 or more are not forwarded; completion is set by InstallClientAsync
        // through CompleteInstallationProgress.
        if (progress.PercentComplete < 100f)
        {
            InstallationProgress installProgress = MapToInstallationProgress(progress);
            _toastService.UpdateInstallationProgress(ctx.ClientName, installProgress);
        }
    }

    public async Task InstallClientAsync(string clientInstanceName)
    {
        if (_stateService.SelectedServer is null)
            throw new InvalidOperationException("No server selected.");

        TalroRio.Horizon.Domain.ServerModels.PrimalServer server = _stateService.SelectedServer;
        string gameType = server.GameType;
        // An empty argument falls back to the selected client's name, then the server's game type,
        // then "Client"; for example "" with no selected client on a server of game type "arena"
        // gives "arena".
        string clientName = string.IsNullOrEmpty(clientInstanceName)
            ? _stateService.SelectedClient?.ClientName ?? server.GameType ?? "Client"
            : clientInstanceName;

        // A repeated name only warns and returns, leaving the running install and its toast
        // untouched.
        if (_activeInstallations.ContainsKey(clientName))
        {
            _toastService.ShowToast("Already Installing", $"{clientName} is already being installed.", ToastType.Warning);
            return;
        }

        CancellationTokenSource cts = new();
        InstallationContext ctx = new()
        {
            CancellationSource = cts,
            ClientName = clientName
        };

        // Registered before the toast starts, so tagged reports for this name are routed to its
        // context from the start.
        _activeInstallations[clientName] = ctx;
        this.RaisePropertyChanged(nameof(IsInstalling));

        Console.WriteLine($"InstallationViewModel: Starting installation for '{clientName}' (gameType='{gameType}', server: {server.ServerName})");

        // The toast's cancel button cancels this install's token, which CheckAndInstallAsync
        // receives.
        _toastService.StartInstallationProgress(clientName, onCancel: () => cts.Cancel());

        try
        {
            bool success = await _softwareService.CheckAndInstallAsync(
                gameType,
                clientName,
                server.PatchNumber,
                cts.Token);

            if (success)
            {
                _toastService.CompleteInstallationProgress(clientName);
                InstallationCompleted?.Invoke(gameType, clientName);
            }
            else
            {
                _toastService.FailInstallationProgress(clientName, "Installation failed");
            }
        }
        catch (OperationCanceledException) when (cts.Token.IsCancellationRequested)
        {
            _toastService.CancelInstallationProgress(clientName);
            _toastService.ShowCancelledToast("Cancelled", $"Installation of {clientName} was cancelled");
        }
        catch (Exception ex)
        {
            _toastService.FailInstallationProgress(clientName, ex.Message);
        }
        finally
        {
            // Runs on every outcome, so the name is freed for a new install and IsInstalling turns
            // false once the last install ends.
            _activeInstallations.TryRemove(clientName, out _);
            cts.Dispose();
            this.RaisePropertyChanged(nameof(IsInstalling));
        }
    }

    /// <summary>
    /// Reads a leading bracketed name: "[Alpha] Downloading" gives "Alpha". "[] Downloading", a
    /// text without a leading "[", or an empty text fall back to the selected client's name or
    /// "Client".
    /// </summary>
    private string ExtractClientNameFromProgress(string? operation)
    {
        if (string.IsNullOrEmpty(operation))
            return _stateService.SelectedClient?.ClientName ?? "Client";

        // Check if operation contains client name in square brackets like "[BaseClientName] Task description"
        if (operation.StartsWith("[") && operation.Contains("]"))
        {
            int closeBracketIndex = operation.IndexOf("]");
            string clientName = operation.Substring(1, closeBracketIndex - 1);
            if (!string.IsNullOrWhiteSpace(clientName))
            {
                return clientName;
            }
        }

        // Fallback to selected client name
        return _stateService.SelectedClient?.ClientName ?? "Client";
    }

    /// <summary>
    /// On any exception the fallback uses the Downloading phase and clamps both progress values
    /// into 0..100, so the toast still receives a value.
    /// </summary>
    private InstallationProgress MapToInstallationProgress(ProgressInfo progressInfo)
    {
        try
        {
            InstallationPhase phase = DetermineInstallationPhase(progressInfo);
            float phaseProgress = CalculatePhaseProgress(progressInfo, phase);

            return new InstallationProgress
            {
                CurrentPhase = phase,
                OverallProgress = progressInfo.PercentComplete,
                PhaseProgress = phaseProgress,
                CurrentFile = progressInfo.CurrentFile ?? "",
                Operation = progressInfo.Operation ?? ""
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine($"InstallationViewModel: Error mapping installation progress: {ex.Message}");

            // Fallback with basic progress tracking
            return new InstallationProgress
            {
                CurrentPhase = InstallationPhase.Downloading,
                OverallProgress = Math.Max(0, Math.Min(100, progressInfo.PercentComplete)),
                PhaseProgress = Math.Max(0, Math.Min(100, progressInfo.PercentComplete)),
                CurrentFile = progressInfo.CurrentFile ?? "",
                Operation = progressInfo.Operation ?? "Processing"
            };
        }
    }

    /// <summary>
    /// The first matching test wins, so order matters: "Downloading patch" is Downloading although
    /// it also contains "patch", and "mov" also matches "remove". Completed is reached only when no
    /// keyword or status matched before it; anything else unmatched counts as Downloading.
    /// </summary>
    private InstallationPhase DetermineInstallationPhase(ProgressInfo progressInfo)
    {
        string? operation = progressInfo.Operation?.ToLowerInvariant() ?? "";

        // Check operation name first
        if (operation.Contains("download") || operation.Contains("starting") || progressInfo.Status == OperationStatus.Downloading)
        {
            return InstallationPhase.Downloading;
        }
        else if (operation.Contains("extract") || operation.Contains("7z") || operation.Contains("archive") || progressInfo.Status == OperationStatus.Extracting)
        {
            return InstallationPhase.Extracting;
        }
        else if (operation.Contains("finaliz") || operation.Contains("configur") || operation.Contains("install") || operation.Contains("patch") || operation.Contains("mov") || progressInfo.Status == OperationStatus.Installing)
        {
            return InstallationPhase.Moving;
        }
        else if (progressInfo.PercentComplete >= 100f || progressInfo.Status == OperationStatus.Complete)
        {
            return InstallationPhase.Completed;
        }

        return InstallationPhase.Downloading; // Default fallback
    }

    /// <summary>
    /// Rescales overall percent into the phase's own 0..100 band: Downloading at 30 gives 60,
    /// Extracting at 72.5 gives (22.5 / 45) * 100 = 50, Moving at 97 gives 40. A percent outside
    /// its phase's band gives 100, for example Extracting at 40 or Moving at 90.
    /// </summary>
    private float CalculatePhaseProgress(ProgressInfo progressInfo, InstallationPhase phase)
    {
        // Calculate progress within the current phase
        return phase switch
        {
            InstallationPhase.Downloading => progressInfo.PercentComplete <= 50 ? progressInfo.PercentComplete * 2 : 100, // Assume download is roughly 50% of total
            InstallationPhase.Extracting => progressInfo.PercentComplete > 50 && progressInfo.PercentComplete <= 95 ? ((progressInfo.PercentComplete - 50) / 45) * 100 : 100, // Extraction is roughly 45% of total
            InstallationPhase.Moving => progressInfo.PercentComplete > 95 ? ((progressInfo.PercentComplete - 95) / 5) * 100 : 100, // Finalization is roughly 5% of total
            InstallationPhase.Completed => 100,
            _ => progressInfo.PercentComplete
        };
    }
}
