/*
 * Presents the client's notifications through two Message.Avalonia managers: a center-down host
 * for prompts, Progress-type toasts and cancellation notices, and the default manager for ordinary
 * toasts and live progress bars. Simple toasts pick a border brush and duration by ToastType and
 * log failures to the console instead of throwing. Installation progress works by polling:
 * StartInstallationProgress opens a progress message whose loop reads per-client snapshots that
 * the Update, Complete, Cancel and Fail methods rewrite or remove, all keyed by "install_" plus
 * the client name. Uninstall progress keeps its own cancellation map keyed by "uninstall_". The
 * interactive prompts put a card inside a center-down message and complete a TaskCompletionSource
 * when that card raises Completed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Avalonia;
using Avalonia.Media;
using ReactiveUI;
using Message.Avalonia;
using Message.Avalonia.Models;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Client.Services
{
    public class ToastService : ReactiveObject, IToastService
    {
        /// <summary>
        /// Builder of the client creation message currently on screen, stored as object and
        /// dismissed through dynamic dispatch in CloseClientCreationToast; null when none is
        /// tracked.
        /// </summary>
        private object? _currentClientCreationMessage;
        /// <summary>
        /// Both managers are assigned once in the constructor. Prompts, Progress-type toasts and
        /// cancellation notices use the center-down one, and everything else uses the bottom-right
        /// one.
        /// </summary>
        private readonly MessageManager _centerDownManager;
        private readonly MessageManager _bottomRightManager;
        /// <summary>
        /// Stamped with DateTime.Now when installation progress starts for a key, and removed
        /// together with the other per-key entries during cleanup.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastUpdateTimes = new();
        /// <summary>
        /// Holds, as object, the reporter handed to an installation message's progress callback,
        /// under the same "install_" key as the other maps.
        /// </summary>
        private readonly Dictionary<string, object> _progressReporters = new(); // For updating progress
        /// <summary>
        /// Latest snapshot per install key. The monitoring loop polls it every 100 ms, and
        /// HasActiveInstallationProgress counts it to decide whether installation work is active.
        /// </summary>
        private readonly Dictionary<string, InstallationProgress> _currentProgressData = new(); // Current progress data
        /// <summary>
        /// One source per install key, and cancelling it ends that key's monitoring loop. Code that
        /// cancels a source also disposes and removes it, so a present entry marks a run that has
        /// not yet been stopped.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _progressCancellationSources = new(); // For installation progress cancellation

        // Track cancellation sources per uninstall progress (keyed by "uninstall_" + clientName)
        private readonly Dictionary<string, CancellationTokenSource> _uninstallCancellationSources = new();

        // Safe resource accessor: returns the themed brush, or null when it cannot be found
        private IBrush GetBrushResource(string key)
        {
            // Passes a null theme variant to TryGetResource. A missing key, or a resource that is
            // not an IBrush, falls through to the null return, and callers pass that null straight
            // to WithBorder.
            try
            {
                if (Avalonia.Application.Current?.Resources.TryGetResource(key, null, out var res) == true)
                {
                    if (res is IBrush b) return b;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Failed to get brush resource '{key}': {ex.Message}");
            }
            return null;
        }

        public ToastService()
        {
            // Create two managers:
            // 1. Center-down for prompts (login, confirmations, etc.)
            // 2. Bottom-right for general notifications and progress

            _centerDownManager = new MessageManager { HostId = "CenterDown" };
            // The bottom-right manager is the library's static Default instance rather than a new
            // one, so other code that shows through MessageManager.Default shares the same host.
            _bottomRightManager = MessageManager.Default;
        }

        /// <summary>
        /// Performs no setup, because both managers are ready after construction; calling it only
        /// writes a log line.
        /// </summary>
        public void Initialize()
        {
            Console.WriteLine("ToastService: Message.Avalonia initialized");
        }

        /// <summary>
        /// Title and message are joined as "title: message", or the message is used alone when the
        /// title is null or empty; for example, ("Saved", "Profile stored") shows "Saved: Profile
        /// stored". Any exception raised while building or showing the message is logged and not
        /// rethrown.
        /// </summary>
        public void ShowToast(string title, string message, ToastType type = ToastType.Info)
        {
            try
            {
                // Create message content without icons
                var content = string.IsNullOrEmpty(title) ? message : $"{title}: {message}";

                // Check if this is a toast type that should appear in CenterDown
                if (ShouldUseCenterDown(type))
                {
                    // ShowToastCenterDown receives the raw title and message and builds the same
                    // content string itself.
                    ShowToastCenterDown(title, message, type);
                    return;
                }

                // Show message based on type (everything else goes bottom-right)
                switch (type)
                {
                    // Durations by type are Success 3, Warning 5, ErrorAutoClose 5, and Info or
                    // default 4, while Error sets none. ShowToastCenterDown repeats the same
                    // table, so a change to one should be made in the other as well.
                    case ToastType.Success:
                        _bottomRightManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("TerminalGreenBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(3)
                            .ShowSuccess();
                        break;

                    case ToastType.Warning:
                        _bottomRightManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("TerminalAmberBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(5)
                            .ShowWarning();
                        break;

                    case ToastType.Error:
                        _bottomRightManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .ShowError(); // No auto-dismiss
                        break;

                    case ToastType.ErrorAutoClose:
                        _bottomRightManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(5)
                            .ShowError(); // 5 second duration
                        break;

                    case ToastType.Info:
                    case ToastType.Progress:
                    // Any ToastType not matched above, including values outside the named members,
                    // falls to this red-bordered 4-unit info style.
                    default:
                        _bottomRightManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(4)
                            .ShowInfo();
                        break;
                }

                Console.WriteLine($"ToastService: Message shown [{type}]: {content}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing toast: {ex.Message}");
            }
        }

        /// <summary>
        /// Uses the same styling table as the bottom-right branch of ShowToast, but shows each case
        /// on the center-down host and gives Progress its own case, styled like Info. Callers can
        /// invoke it directly to put any type in the center.
        /// </summary>
        public void ShowToastCenterDown(string title, string message, ToastType type = ToastType.Info)
        {
            try
            {
                // Create message content
                var content = string.IsNullOrEmpty(title) ? message : $"{title}: {message}";

                // Show message in center-down manager based on type
                switch (type)
                {
                    case ToastType.Success:
                        _centerDownManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("TerminalGreenBrush"),  new Thickness(1),new CornerRadius(2))
                            .WithDuration(3)
                            .ShowSuccess();
                        break;

                    case ToastType.Warning:
                        _centerDownManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("TerminalAmberBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(5)
                            .ShowWarning();
                        break;

                    case ToastType.Error:
                        _centerDownManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .ShowError(); // No auto-dismiss
                        break;

                    case ToastType.ErrorAutoClose:
                        _centerDownManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(5)
                            .ShowError(); // 5 second duration
                        break;

                    case ToastType.Progress:
                        _centerDownManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(4)
                            .ShowInfo();
                        break;

                    case ToastType.Info:
                    default:
                        _centerDownManager.CreateMessage()
                            .WithMessage(content)
                            .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                            .WithDuration(4)
                            .ShowInfo();
                        break;
                }

                Console.WriteLine($"ToastService: Center-down message shown [{type}]: {content}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing center-down toast: {ex.Message}");
            }
        }

        /// <summary>
        /// This is the single place that decides which ShowToast types skip the bottom-right host.
        /// Adding a type here moves it to the center without touching the switch in ShowToast.
        /// </summary>
        private static bool ShouldUseCenterDown(ToastType type)
        {
            // Progress messages go to the center-down host
            return type == ToastType.Progress;
        }

        // Helper method for prominent cancelled messages that appear in the center
        public void ShowCancelledToast(string title, string message)
        {
            // Ignores ToastType routing and hard-codes the warning style, an amber border and a
            // 3-unit duration, prefixing the text with a cross mark. The installation monitoring
            // loop calls this when it stops.
            try
            {
                var content = string.IsNullOrEmpty(title) ? message : $"{title}: {message}";

                // Always show cancelled messages in the center for prominence
                _centerDownManager.CreateMessage()
                    .WithMessage($"❌ {content}")
                    .WithBorder(GetBrushResource("TerminalAmberBrush"), new Thickness(1),new CornerRadius(2))
                    .WithDuration(3)
                    .ShowWarning();

                Console.WriteLine($"ToastService: Cancelled message shown (center-down): {content}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing cancelled toast: {ex.Message}");
            }
        }

        public void ShowProgressToast(string title, string message, float progress)
        {
            try
            {
                // Only show progress toast for significant milestones to avoid spam
                if (progress <= 0 || progress >= 100 || progress % 25 == 0)
                {
                    // Examples: 0, 100 and 50 are shown, while 37.5 is skipped because 37.5 % 25
                    // is 12.5. Values such as -5 or 120 are shown because they fall outside the
                    // range 0 to 100. The F1 format renders 50 as "50.0%", and because the type is
                    // Info these toasts go to the bottom-right host.
                    string progressMessage = $"{message} ({progress:F1}%)";
                    ShowToast(title, progressMessage, ToastType.Info);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing progress toast: {ex.Message}");
            }
        }

        public void UpdateProgressToast(string id, string title, string message, float progress)
        {
            try
            {
                if (progress >= 100)
                {
                    // At or above 100 the message argument is dropped, and a Success toast reads
                    // "<title> completed successfully". Each call posts a new toast through
                    // ShowToast rather than changing an earlier one.
                    ShowToast("Complete", $"{title} completed successfully", ToastType.Success);
                }
                else
                {
                    string progressMessage = $"{message} ({progress:F1}%)";
                    // In-progress updates use the Progress type, which ShowToast routes to the
                    // center-down host with a 4-second info style.
                    ShowToast(title, progressMessage, ToastType.Progress);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error updating progress toast: {ex.Message}");
            }
        }

        public void StartInstallationProgress(string clientName, Action? onCancel = null, string? title = null)
        {
            try
            {
                // All installation state for a client shares this key; a client named "Foo" uses
                // "install_Foo" in every dictionary. The Update, Complete, Cancel and Fail methods
                // build the key the same way, so a change to the prefix has to be made in all of
                // them.
                var progressKey = "install_" + clientName;

                // Clean up any existing installation progress for this client
                if (_currentProgressData.ContainsKey(progressKey))
                {
                    try
                    {
                        // Cancel and dispose the existing cancellation source
                        try
                        {
                            if (_progressCancellationSources.ContainsKey(progressKey))
                            {
                                _progressCancellationSources[progressKey].Cancel();
                                _progressCancellationSources[progressKey].Dispose();
                                _progressCancellationSources.Remove(progressKey);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"ToastService: Error disposing existing installation message: {ex.Message}");
                        }
                    }
                    finally
                    {
                        // The finally block clears the old entries even if cancelling the old
                        // source threw, so the new run below starts from an empty slot. The old
                        // loop sees its install token cancelled on its next check and leaves.
                        _progressReporters.Remove(progressKey);
                        _lastUpdateTimes.Remove(progressKey);
                        _currentProgressData.Remove(progressKey);
                    }
                }

                // Create a cancellation token source for this installation
                var cancellationSource = new CancellationTokenSource();
                // Registered before the message is shown so that the loop's finally can compare
                // against it. Only the run whose source is still stored under the key removes the
                // shared entries.
                _progressCancellationSources[progressKey] = cancellationSource;
                var installToken = cancellationSource.Token;

                // Initialize progress data
                _currentProgressData[progressKey] = new InstallationProgress
                {
                    CurrentPhase = InstallationPhase.Downloading,
                    OverallProgress = 0f,
                    PhaseProgress = 0f,
                    CurrentFile = "",
                    Operation = "Preparing installation..."
                };

                // Start with a progress bar message only - this creates a message with built-in progress bar
                string progressTitle = title ?? ($"Installing {clientName}");

                // The callback passed to WithProgress receives a reporter and a cancellation token
                // from the message. Everything it displays comes from _currentProgressData, which
                // the other installation methods rewrite.
                _bottomRightManager.CreateProgress()
                    .WithTitle(progressTitle)
                    .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                    .WithProgress(async (progress, cancellationToken) =>
                    {
                        // Store the progress reporter for updates
                        _progressReporters[progressKey] = progress;

                        // The first report fires before the loop so the bar has text at once. The
                        // loop's first pass then replaces it, because lastReportedMessage starts
                        // empty and lastReportedProgress starts at -1.
                        try
                        {
                            // Initial progress report
                            progress.Report("Preparing installation...", 0);

                            // Keep the message alive until we're told to stop or the user cancels
                            float lastReportedProgress = -1;
                            string lastReportedMessage = "";

                            // Stops when either the token supplied with the message or this run's
                            // install token is cancelled. When it stops without an exception, the
                            // code after the loop reports the canceled text, calls
                            // ShowCancelledToast and invokes onCancel. An
                            // OperationCanceledException from Task.Delay takes the same three
                            // steps in the catch block.
                            while (!cancellationToken.IsCancellationRequested && !installToken.IsCancellationRequested)
                            {
                                // Check if we have updated progress data
                                if (_currentProgressData.ContainsKey(progressKey))
                                {
                                    var progressData = _currentProgressData[progressKey];

                                    // Create a user-friendly phase name
                                    // Prefer server-provided waiting messages if present
                                    string phaseName;
                                    // An Operation starting with "Waiting", in any letter case, is
                                    // shown verbatim in place of the phase label. Other Operation
                                    // text is not displayed, so an Extracting phase with Operation
                                    // "Unpacking" still reads "Extracting: 42.0%".
                                    if (!string.IsNullOrEmpty(progressData.Operation) && progressData.Operation.StartsWith("Waiting", StringComparison.OrdinalIgnoreCase))
                                    {
                                        phaseName = progressData.Operation;
                                    }
                                    else
                                    {
                                        // Moving is labelled "Installing", and any phase other
                                        // than the four named here reads "Processing".
                                        phaseName = progressData.CurrentPhase switch
                                        {
                                            InstallationPhase.Downloading => "Downloading",
                                            InstallationPhase.Extracting => "Extracting",
                                            InstallationPhase.Moving => "Installing",
                                            InstallationPhase.Completed => "Completed",
                                            _ => "Processing"
                                        };
                                    }

                                    // Create a comprehensive message
                                    bool isIndeterminate = progressData.OverallProgress < 0;
                                    // A negative OverallProgress marks indeterminate work, so only
                                    // the phase text is reported, with no percentage. For example,
                                    // the initial snapshot (Downloading, 0, Operation "Preparing
                                    // installation...", no file) renders as "Downloading: 0.0%".
                                    string progressMessage = isIndeterminate ? phaseName : CreateInstallationMessage(progressData, phaseName);

                                    // Only update if progress or message changed
                                    if (Math.Abs(progressData.OverallProgress - lastReportedProgress) > 0.1f || progressMessage != lastReportedMessage)
                                    {
                                        // Reports only when the value moved by more than 0.1 or
                                        // the text changed. A move from 42.0 to 42.05 with the
                                        // same text is skipped, while a move from 42.0 to 42.2 is
                                        // reported.
                                        Console.WriteLine($"ToastService: Reporting progress {progressData.OverallProgress:F1}% with message: {progressMessage}");

                                        if (isIndeterminate)
                                        {
                                            progress.Report(progressMessage);
                                        }
                                        else
                                        {
                                            // Clamped to the range 0 to 100 before reporting, so
                                            // 130.5 is sent as 100, while lastReportedProgress
                                            // keeps the unclamped value.
                                            double safeProgress = Math.Max(0, Math.Min(100, (double)progressData.OverallProgress));
                                            progress.Report(progressMessage, safeProgress);
                                        }

                                        lastReportedProgress = progressData.OverallProgress;
                                        lastReportedMessage = progressMessage;
                                    }
                                }

                                // Wait a bit before checking again
                                await Task.Delay(100, cancellationToken);
                            }

                            // If we reach here, the installation was cancelled
                            progress.Report("❌ Installation canceled", 0);

                            // Show cancellation toast
                            ShowCancelledToast("Installation Cancelled", $"{clientName} installation was cancelled by user");

                            // Call the onCancel handler if provided
                            onCancel?.Invoke();
                        }
                        catch (OperationCanceledException)
                        {
                            // User cancelled the installation
                            progress.Report("❌ Installation canceled", 0);

                            // Show cancellation toast
                            ShowCancelledToast("Installation Cancelled", $"{clientName} installation was cancelled");

                            // Call the onCancel handler if provided
                            onCancel?.Invoke();
                        }
                        finally
                        {
                            // Clean up when done
                            if (_progressCancellationSources.TryGetValue(progressKey, out var currentSource) && currentSource == cancellationSource)
                            {
                                // Ownership check: if a newer StartInstallationProgress for the
                                // same client has already replaced the source, this older loop
                                // leaves the newer run's entries alone. When Cancel, Fail or
                                // Complete has already removed the entry, TryGetValue fails and
                                // nothing is touched here.
                                _progressReporters.Remove(progressKey);
                                _currentProgressData.Remove(progressKey);
                                _progressCancellationSources.Remove(progressKey);
                            }
                        }
                    })
                    .ShowInfo();

                // Records when this run started for the key; the cleanup paths remove it together
                // with the other per-key entries.
                _lastUpdateTimes[progressKey] = DateTime.Now;

                Console.WriteLine($"ToastService: Started installation progress for {clientName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error starting installation progress: {ex.Message}");
            }
        }

        public void UpdateInstallationProgress(string clientName, InstallationProgress progress)
        {
            try
            {
                // The key must match the one built in StartInstallationProgress, or the update is
                // only logged as having no active data.
                var progressKey = "install_" + clientName;
                Console.WriteLine($"ToastService: UpdateInstallationProgress called - {clientName}: {progress.OverallProgress:F1}%, Phase: {progress.CurrentPhase}, Operation: '{progress.Operation}'");

                // Instead of throttling here, just update the progress data
                // The progress monitoring loop will handle throttling
                if (_currentProgressData.ContainsKey(progressKey))
                {
                    var oldProgress = _currentProgressData[progressKey];

                    // Don't update if already marked as completed
                    if (oldProgress.CurrentPhase == InstallationPhase.Completed)
                    {
                        // Once CompleteInstallationProgress has written the Completed snapshot,
                        // later updates are dropped, so the final 100% state is what the loop
                        // shows during the closing delay.
                        Console.WriteLine($"ToastService: Ignoring progress update - installation already completed for {clientName}");
                        return;
                    }

                    // A new snapshot is stored with the five fields copied from the argument. The
                    // monitoring loop picks it up on its next 100 ms pass and applies its own
                    // change threshold.
                    _currentProgressData[progressKey] = new InstallationProgress
                    {
                        CurrentPhase = progress.CurrentPhase,
                        OverallProgress = progress.OverallProgress,
                        PhaseProgress = progress.PhaseProgress,
                        CurrentFile = progress.CurrentFile,
                        Operation = progress.Operation
                    };
                    Console.WriteLine($"ToastService: Updated progress data - {clientName}: {progress.Operation} {progress.OverallProgress:F1}% (was {oldProgress.OverallProgress:F1}%)");
                }
                else
                {
                    // Updates for a key with no entry, because progress was never started or was
                    // already cleaned up, are only logged. A late update after cancellation
                    // therefore cannot restart the progress display.
                    Console.WriteLine($"ToastService: No active progress data for {clientName}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error updating installation progress: {ex.Message}");
            }
        }

        public void CompleteInstallationProgress(string clientName)
        {
            try
            {
                var progressKey = "install_" + clientName;

                // Mark progress as completed first
                if (_currentProgressData.ContainsKey(progressKey))
                {
                    // The loop renders this snapshot as "Completed: 100.0%", because its Operation
                    // does not start with "Waiting" and CurrentFile is empty. The entry also keeps
                    // HasActiveInstallationProgress true until the delayed cleanup.
                    _currentProgressData[progressKey] = new InstallationProgress
                    {
                        CurrentPhase = InstallationPhase.Completed,
                        OverallProgress = 100f,
                        PhaseProgress = 100f,
                        CurrentFile = "",
                        Operation = "🎉 Installation completed successfully!"
                    };
                    Console.WriteLine($"ToastService: Marked installation as completed for {clientName}");

                    // Give it a moment to show the completed state, then cleanup
                    Task.Delay(2000).ContinueWith(_ => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        // Cancel the monitoring loop
                        if (_progressCancellationSources.ContainsKey(progressKey))
                        {
                            // Runs about two seconds later, posted to the UI thread through
                            // Dispatcher.UIThread.Post, so the dictionaries are changed there
                            // rather than on the continuation's thread. The containment check
                            // covers a run that Cancel or Fail stopped during the delay.
                            _progressCancellationSources[progressKey].Cancel();
                            _progressCancellationSources[progressKey].Dispose();
                            _progressCancellationSources.Remove(progressKey);
                        }

                        CleanupInstallationProgress(progressKey);
                    }));
                }
                else
                {
                    // No progress data, just cleanup immediately
                    ShowToast("Installation Complete", $"{clientName} has been installed successfully", ToastType.Success);
                    // With no active entry there is no progress message to update, so a plain
                    // Success toast is shown instead, and cleanup still runs to drop any leftover
                    // source or timestamp.
                    CleanupInstallationProgress(progressKey);
                }

                Console.WriteLine($"ToastService: Completed installation progress for {clientName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error completing installation progress: {ex.Message}");
            }
        }

        public void CancelInstallationProgress(string clientName)
        {
            try
            {
                // A null name becomes an empty name. The key gets the same "install_" prefix
                // as the other installation methods.
                var key = "install_" + (clientName ?? "");

                // Cancel the cancellation token source
                if (_progressCancellationSources.ContainsKey(key))
                {
                    // Cancelling ends the monitoring loop, which then shows the cancelled notice
                    // and calls the onCancel given to StartInstallationProgress. Because the
                    // source is removed here first, the loop's finally finds no matching entry,
                    // and CleanupInstallationProgress removes the remaining data.
                    _progressCancellationSources[key].Cancel();
                    _progressCancellationSources[key].Dispose();
                    _progressCancellationSources.Remove(key);
                }

                CleanupInstallationProgress(key);

                Console.WriteLine($"ToastService: Cancelled installation progress for {clientName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error cancelling installation progress: {ex.Message}");
            }
        }

        public void FailInstallationProgress(string clientName, string? errorMessage = null)
        {
            try
            {
                var progressKey = "install_" + clientName;
                var message = errorMessage ?? $"{clientName} installation failed";

                // A null errorMessage becomes "<name> installation failed". The toast uses
                // ToastType.Error, which sets no duration, and it is shown before the run is
                // cancelled and cleaned up.
                ShowToast("Installation Failed", message, ToastType.Error);

                // Cancel the cancellation token source
                if (_progressCancellationSources.ContainsKey(progressKey))
                {
                    _progressCancellationSources[progressKey].Cancel();
                    _progressCancellationSources[progressKey].Dispose();
                    _progressCancellationSources.Remove(progressKey);
                }

                CleanupInstallationProgress(progressKey);

                Console.WriteLine($"ToastService: Failed installation progress for {clientName}: {message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error failing installation progress: {ex.Message}");
            }
        }

        public void StartUninstallProgress(string clientName)
        {
            try
            {
                // Uninstall keys use the "uninstall_" prefix and a separate dictionary, so an
                // install and an uninstall of the same client use different state.
                var progressKey = "uninstall_" + clientName;

                // Clean up any existing uninstall progress for this client
                if (_uninstallCancellationSources.ContainsKey(progressKey))
                {
                    try
                    {
                        // A previous run for the same client is cancelled and disposed. Any
                        // exception from that is swallowed, and the finally block removes the
                        // entry regardless.
                        _uninstallCancellationSources[progressKey].Cancel();
                        _uninstallCancellationSources[progressKey].Dispose();
                    }
                    catch { }
                    finally
                    {
                        _uninstallCancellationSources.Remove(progressKey);
                    }
                }

                var cancellationSource = new CancellationTokenSource();
                _uninstallCancellationSources[progressKey] = cancellationSource;
                var uninstallToken = cancellationSource.Token;

                // Start with indeterminate progress - use _bottomRightManager so it gets stacked/centered like other messages
                _bottomRightManager.CreateProgress()
                    .WithTitle($"Uninstalling {clientName}...")
                    .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                    .WithProgress(async (progress, cancellationToken) =>
                    {
                        try
                        {
                            // Keep the message alive until we're told to stop or the task is canceled
                            progress.Report("Removing files...");
                            // The callback only reports the fixed "Removing files..." text with no
                            // percentage, then waits; nothing updates it afterwards. It ends when
                            // CompleteUninstallProgress or FailUninstallProgress cancels this
                            // run's source, or when the message's own token is cancelled. Its
                            // empty catch absorbs the cancellation thrown by Task.Delay.
                            while (!cancellationToken.IsCancellationRequested && !uninstallToken.IsCancellationRequested)
                            {
                                await Task.Delay(100, cancellationToken);
                            }
                        }
                        catch (OperationCanceledException) { }
                    })
                    .ShowInfo();

                Console.WriteLine($"ToastService: Started uninstall progress for {clientName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error starting uninstall progress: {ex.Message}");
            }
        }

        public void CompleteUninstallProgress(string clientName)
        {
            try
            {
                var progressKey = "uninstall_" + clientName;

                // Stop monitoring
                if (_uninstallCancellationSources.ContainsKey(progressKey))
                {
                    // Cancelling stops the waiting loop started by StartUninstallProgress. The
                    // success toast below is shown whether or not a run was registered for this
                    // key.
                    _uninstallCancellationSources[progressKey].Cancel();
                    _uninstallCancellationSources[progressKey].Dispose();
                    _uninstallCancellationSources.Remove(progressKey);
                }

                // Show success message
                ShowToast("Uninstalled", $"{clientName} uninstalled.", ToastType.Success);
                Console.WriteLine($"ToastService: Completed uninstall progress for {clientName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error completing uninstall progress: {ex.Message}");
            }
        }

        public void FailUninstallProgress(string clientName, string? errorMessage = null)
        {
            try
            {
                var progressKey = "uninstall_" + clientName;

                if (_uninstallCancellationSources.ContainsKey(progressKey))
                {
                    _uninstallCancellationSources[progressKey].Cancel();
                    _uninstallCancellationSources[progressKey].Dispose();
                    _uninstallCancellationSources.Remove(progressKey);
                }

                // Works like CompleteUninstallProgress but shows an Error toast, which sets no
                // duration. A null errorMessage becomes "Failed to uninstall <name>".
                var message = errorMessage ?? $"Failed to uninstall {clientName}";
                ShowToast("Uninstall Failed", message, ToastType.Error);
                Console.WriteLine($"ToastService: Failed uninstall progress for {clientName}: {message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error failing uninstall progress: {ex.Message}");
            }
        }

        /// <summary>
        /// Counts only _currentProgressData entries. Uninstall runs, which are tracked only in
        /// _uninstallCancellationSources, never make this true, while a completed install keeps it
        /// true for about two seconds until the delayed cleanup.
        /// </summary>
        public bool HasActiveInstallationProgress()
        {
            // Return true if there are any entries in the installation progress tracking dictionary
            // This prevents the app from closing during installation
            return _currentProgressData.Count > 0;
        }

        private void CleanupInstallationProgress(string progressKey)
        {
            // Can be called repeatedly, because Dictionary.Remove on a missing key does nothing,
            // so callers may invoke it after the source has already been cancelled and removed.
            // Any source still present is cancelled here, which stops that key's monitoring loop.
            _progressReporters.Remove(progressKey);
            _lastUpdateTimes.Remove(progressKey);
            _currentProgressData.Remove(progressKey);

            // Cancel and dispose any remaining cancellation token source
            if (_progressCancellationSources.ContainsKey(progressKey))
            {
                _progressCancellationSources[progressKey].Cancel();
                _progressCancellationSources[progressKey].Dispose();
                _progressCancellationSources.Remove(progressKey);
            }
        }

        private static string CreateInstallationMessage(InstallationProgress progress, string phaseText)
        {
            try
            {
                // Create a comprehensive message that includes overall progress and current status
                var message = $"{phaseText}: {progress.OverallProgress:F1}%";

                // Add current file if it's meaningful
                if (!string.IsNullOrEmpty(progress.CurrentFile))
                {
                    // Truncate long filenames
                    var fileName = progress.CurrentFile;
                    // Long names keep their end: a 40-character path becomes "..." plus its last
                    // 27 characters, 30 characters in all. A name of exactly 30 characters is left
                    // unchanged.
                    if (fileName.Length > 30)
                    {
                        fileName = "..." + fileName.Substring(fileName.Length - 27);
                    }
                    // The file name goes on a second line below the first, for example
                    // "Downloading: 42.0%" followed by the shortened file name.
                    message += $"\n{fileName}";
                }

                return message;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error creating installation message: {ex.Message}");
                // The fallback returns the first line only, without the file name.
                return $"{phaseText}: {progress.OverallProgress:F1}%";
            }
        }

        public async Task<LoginToastResult?> ShowLoginToastAsync(string? serverId = null, string? serverName = null,
            string? defaultUsername = null, string? defaultPassword = null,
            bool defaultSaveUsername = false, bool defaultSavePassword = false)
        {
            try
            {
                // The task returned to the caller completes only when the card raises Completed;
                // nothing in this method sets a timeout or completes it another way.
                var tcs = new TaskCompletionSource<LoginToastResult?>();

                // Create the login card
                var loginCard = new Views.Components.LoginToastCard();

                // Configure server context
                if (!string.IsNullOrEmpty(serverId) || !string.IsNullOrEmpty(serverName))
                {
                    // Server info is passed when either the id or the name is non-empty. The
                    // card's ServerId and ServerName are read back into the result when the card
                    // completes.
                    loginCard.SetServerInfo(serverId, serverName);
                }

                // Set defaults for pre-populated values
                if (!string.IsNullOrEmpty(defaultUsername) || !string.IsNullOrEmpty(defaultPassword) || defaultSaveUsername)
                {
                    // Credentials are applied when a username or password is given, or when
                    // defaultSaveUsername is true. defaultSavePassword is passed along but does
                    // not trigger the call on its own.
                    loginCard.SetCredentials(defaultUsername, defaultPassword, defaultSaveUsername, defaultSavePassword);
                }

                // Create the message builder
                var msg = _centerDownManager.CreateMessage();

                // Hide icon and close button, and use the login card as the content
                msg.HideIcon().HideClose().WithContent(loginCard);

                // Subscribe to the completion event
                loginCard.Completed += (_, args) =>
                {
                    try
                    {
                        // Dismiss the toast
                        msg.Dismiss();

                        // Outcomes: Cancel gives null, and a non-empty UserName gives a result in
                        // which a null password becomes an empty string. An empty UserName without
                        // Cancel also gives null, so callers get the same value for both.
                        if (args.Cancel)
                        {
                            tcs.SetResult(null);
                        }
                        else if (!string.IsNullOrEmpty(args.UserName))
                        {
                            var result = new LoginToastResult(
                                args.UserName,
                                args.Password ?? "",
                                args.SaveUsername,
                                args.SavePassword,
                                loginCard.ServerId,
                                loginCard.ServerName
                            );
                            tcs.SetResult(result);
                        }
                        else
                        {
                            tcs.SetResult(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"ToastService: Error handling login completion: {ex.Message}");
                        // SetException passes a handler failure to the awaiting caller, where the
                        // outer catch logs it and returns null.
                        tcs.SetException(ex);
                    }
                };

                // Show the login message
                msg.ShowInfo();

                // Focus on the appropriate field
                if (!string.IsNullOrEmpty(defaultUsername) && string.IsNullOrEmpty(defaultPassword))
                {
                    // With a username given and no password, focus goes to the password field; in
                    // every other case it goes to the username field.
                    loginCard.FocusPassword();
                }
                else
                {
                    loginCard.FocusUsername();
                }

                Console.WriteLine("ToastService: Login toast card displayed");

                // Wait for the result
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing login toast: {ex.Message}");
                return null;
            }
        }

        public async Task<ClientCreationToastResult?> ShowClientCreationToastAsync(string? defaultName = null, string? defaultTab = null, string? gameType = null)
        {
            try
            {
                // Close any existing client creation toast first
                CloseClientCreationToast();

                // Only one client creation toast is tracked at a time, and the call above
                // dismisses the previous one before this card is built.
                var tcs = new TaskCompletionSource<ClientCreationToastResult?>();

                // Create the client creation card
                var clientCreationCard = new Views.Components.ClientCreationToastCard();

                // Configure default values
                if (!string.IsNullOrEmpty(defaultName))
                {
                    clientCreationCard.SetClientName(defaultName);
                }

                // Set the default tab
                if (!string.IsNullOrEmpty(defaultTab))
                {
                    clientCreationCard.SetDefaultTab(defaultTab);
                }

                // Set game context for populating default client IDs
                clientCreationCard.SetGameContext(gameType);

                // Create the message builder
                var msg = _centerDownManager.CreateMessage();

                // Hide icon and close button, and use the client creation card as the content
                msg.HideIcon().HideClose().WithContent(clientCreationCard);

                // Track the new toast
                _currentClientCreationMessage = msg;

                // Subscribe to the completion event
                clientCreationCard.Completed += (_, args) =>
                {
                    try
                    {
                        // Dismiss the toast
                        msg.Dismiss();

                        // Clear our tracking
                        if (_currentClientCreationMessage == msg)
                        {
                            // Clears the field only if it still holds this message, so a newer
                            // toast that replaced it stays tracked.
                            _currentClientCreationMessage = null;
                        }

                        if (args.Cancel)
                        {
                            tcs.SetResult(null);
                        }
                        else if (!string.IsNullOrEmpty(args.ClientName))
                        {
                            // A non-empty ClientName yields a result carrying the import flag and
                            // path; Cancel or an empty name yields null.
                            var result = new ClientCreationToastResult(args.ClientName, args.IsImport, args.ImportPath);
                            tcs.SetResult(result);
                        }
                        else
                        {
                            tcs.SetResult(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"ToastService: Error handling client creation completion: {ex.Message}");
                        tcs.SetException(ex);
                    }
                };

                // Show the client creation message
                msg.ShowInfo();

                // Focus on the client name field
                clientCreationCard.FocusClientName();

                Console.WriteLine("ToastService: Client creation toast card displayed");

                // Wait for the result
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing client creation toast: {ex.Message}");
                return null;
            }
        }

        public void CloseClientCreationToast()
        {
            if (_currentClientCreationMessage != null)
            {
                try
                {
                    // The field is typed object, so Dismiss is bound at run time through dynamic.
                    // The field is cleared both on success and when the call throws, so a failed
                    // dismissal does not stop later toasts from being tracked.
                    dynamic message = _currentClientCreationMessage;
                    message.Dismiss();
                    _currentClientCreationMessage = null;
                    Console.WriteLine("ToastService: Closed existing client creation toast");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"ToastService: Error closing client creation toast: {ex.Message}");
                    _currentClientCreationMessage = null;
                }
            }
        }

        public async Task<ConfirmationToastResult?> ShowConfirmationToastAsync(string title, string message,
            string confirmText = "Yes", string cancelText = "Cancel")
        {
            try
            {
                var tcs = new TaskCompletionSource<ConfirmationToastResult?>();

                // Create the confirmation card
                var confirmationCard = new Views.Components.ConfirmationToastCard();
                confirmationCard.SetConfirmation(title, message, confirmText, cancelText);

                // Create the message builder
                var msg = _centerDownManager.CreateMessage();

                // Hide icon and close button, and use the confirmation card as the content
                msg.HideIcon().HideClose().WithContent(confirmationCard);

                // Subscribe to the completion event
                confirmationCard.Completed += (_, args) =>
                {
                    try
                    {
                        // Dismiss the toast
                        msg.Dismiss();

                        // Cancel yields null; otherwise the card's Confirmed flag is wrapped in a
                        // result, so a non-null result can still carry false.
                        if (args.Cancel)
                        {
                            tcs.SetResult(null);
                        }
                        else
                        {
                            var result = new ConfirmationToastResult(args.Confirmed);
                            tcs.SetResult(result);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"ToastService: Error handling confirmation completion: {ex.Message}");
                        tcs.SetException(ex);
                    }
                };

                // Show the confirmation message
                msg.ShowInfo();

                // Focus on the cancel button by default (safer)
                confirmationCard.FocusCancelButton();

                Console.WriteLine($"ToastService: Confirmation toast card displayed - {title}");

                // Wait for the result
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing confirmation toast: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Shows an uninstall confirmation dialog and then performs uninstall with progress indication
        /// Returns true if user confirmed and uninstall completed, false if cancelled
        /// </summary>
        public async Task<bool> ShowUninstallProgressAsync(string clientName, Func<Task<bool>> uninstallAction)
        {
            try
            {
                // First: Show confirmation in the center
                var confirmed = await _centerDownManager.ShowInformationMessage($"Are you sure you want to uninstall '{clientName}'?", new List<string> {
                                                                                "Yes",
                                                                                "No"
                                                                            });
                // ShowInformationMessage resolves to the chosen button text. Any value other than
                // "Yes" returns false before any uninstall work starts.
                if (confirmed != "Yes")
                {
                    Console.WriteLine($"ToastService: User cancelled uninstall for {clientName}");
                    return false;
                }

                // Second: Show progress in bottom-right with animated progress bar
                var success = false;
                // done is completed in the progress callback's finally block, so this method
                // resumes only after uninstallAction and the closing delay have finished, whatever
                // the outcome.
                var done = new TaskCompletionSource<bool>();

                // Use _bottomRightManager for progress messages so they stack/center with the main progress
                _bottomRightManager.CreateProgress()
                    .WithTitle($"Uninstalling {clientName}")
                    .WithBorder(GetBrushResource("PrimalRedBrush"), new Thickness(1),new CornerRadius(2))
                    .WithProgress(async (progress) =>
                    {
                        try
                        {
                            progress.Report("Preparing to uninstall...");
                            // The bar stays visible for at least about 1.5 seconds: 500 ms here
                            // before the action and 1000 ms after it.
                            await Task.Delay(500); // Give user time to see initial state

                            progress.Report("Removing files...");

                            // Perform the actual uninstall
                            success = await uninstallAction();

                            // Show completion status
                            if (success)
                            {
                                progress.Report("✅ Uninstall completed successfully");
                                await Task.Delay(1000); // Let success message show for 1 second
                            }
                            else
                            {
                                progress.Report("❌ Uninstall failed");
                                await Task.Delay(1000); // Let error message show for 1 second
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"ToastService: Error during uninstall progress: {ex.Message}");
                            // An exception from uninstallAction is caught here, shown in the bar
                            // and turned into a false result instead of reaching the caller.
                            progress.Report($"❌ Uninstall failed: {ex.Message}");
                            await Task.Delay(1000); // Let error message show for 1 second
                            success = false;
                        }
                        finally
                        {
                            // TrySetResult returns false instead of throwing if the task were
                            // already completed, so this finally block cannot raise an exception
                            // of its own here.
                            done.TrySetResult(success);
                        }
                    })
                    .HideIcon()
                    .ShowInfo();

                await done.Task;

                Console.WriteLine($"ToastService: Uninstall progress completed for {clientName}, success: {success}");
                // success is a captured local written inside the callback, and it is read here
                // only after done has completed.
                return success;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing uninstall progress: {ex.Message}");
                return false;
            }
        }

        public async Task<ImportSettingsToastResult?> ShowImportSettingsToastAsync(IEnumerable<TalroRio.Horizon.Domain.ServerModels.PrimalClient> compatibleClients)
        {
            try
            {
                var tcs = new TaskCompletionSource<ImportSettingsToastResult?>();

                // Create the import settings card
                var importSettingsCard = new Views.Components.ImportSettingsToastCard();
                importSettingsCard.SetClients(compatibleClients);

                // Create the message builder
                var msg = _centerDownManager.CreateMessage();

                // Hide icon and close button, and use the import settings card as the content
                msg.HideIcon().HideClose().WithContent(importSettingsCard);

                // Subscribe to the completion event
                importSettingsCard.Completed += (_, args) =>
                {
                    try
                    {
                        // Dismiss the toast
                        msg.Dismiss();

                        // A missing SelectedClient is treated like Cancel. Otherwise the three
                        // import flags are passed through as chosen on the card.
                        if (args.Cancel || args.SelectedClient == null)
                        {
                            tcs.SetResult(null);
                        }
                        else
                        {
                            var result = new ImportSettingsToastResult(
                                args.SelectedClient,
                                args.ImportEffects,
                                args.ImportShadows,
                                args.ImportDisplayAudio);
                            tcs.SetResult(result);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"ToastService: Error handling import settings completion: {ex.Message}");
                        tcs.SetException(ex);
                    }
                };

                // Show the import settings message
                msg.ShowInfo();

                // Focus on the combobox
                importSettingsCard.FocusComboBox();

                Console.WriteLine("ToastService: Import settings toast card displayed");

                // Wait for the result
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing import settings toast: {ex.Message}");
                return null;
            }
        }

        public async Task<Domain.Enums.UpdatePromptChoice> ShowUpdateRequiredPromptAsync(string clientName, int currentVersion, int availableVersion)
        {
            try
            {
                // Create message text with version info
                var messageText = $"An update is required for {clientName}.\n\nCurrent version: {currentVersion}\nAvailable version: {availableVersion}\n\nYou must update before launching.";

                // Show with Update/Cancel buttons
                var result = await _centerDownManager.ShowInformationMessage(messageText, new List<string> { "Update Now", "Cancel" });

                // Only the exact text "Update Now" maps to UpdateNow. "Cancel", any other result
                // and any exception all map to Cancel, and the versions appear in the text as
                // plain integers.
                Console.WriteLine($"ToastService: Update prompt result: {result}");

                // Map result to enum
                return result == "Update Now" ? Domain.Enums.UpdatePromptChoice.UpdateNow : Domain.Enums.UpdatePromptChoice.Cancel;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ToastService: Error showing update prompt: {ex.Message}");
                return Domain.Enums.UpdatePromptChoice.Cancel;
            }
        }
    }
}
