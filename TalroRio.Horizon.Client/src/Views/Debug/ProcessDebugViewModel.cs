/*
 * Shows a debug view of the processes tied to active game sessions from an IGameSessionService. It
 * refreshes when a session changes and every two seconds, and both paths post the refresh to the
 * Avalonia UI thread. Each refresh rebuilds TrackedProcesses from each session's main and sibling
 * process ids. It then scans every OS process for names that overlap the main-process names.
 * Nothing is shown until Initialize supplies the service, because refresh returns early while it
 * is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using TalroRio.Horizon.Domain.Interfaces;
using Avalonia.Threading;

namespace TalroRio.Horizon.Client.Views.Debug;

public class ProcessDebugViewModel : INotifyPropertyChanged
{
    public ObservableCollection<TrackedProcessInfo> TrackedProcesses { get; } = new();

    private IGameSessionService? _sessionService;
    private int _processCount;
    private System.Threading.Timer? _refreshTimer;

    public string StatusText
    {
        get => _statusText;
        set { _statusText = value; OnPropertyChanged(); }
    }

    public string TrackingPattern
    {
        get => _trackingPattern;
        set { _trackingPattern = value; OnPropertyChanged(); }
    }

    public string SystemProcesses
    {
        get => _systemProcesses;
        set { _systemProcesses = value; OnPropertyChanged(); }
    }

    public int ProcessCount
    {
        get => _processCount;
        set { _processCount = value; OnPropertyChanged(); }
    }

    private string _statusText = "Initializing...";
    private string _trackingPattern = "";
    private string _systemProcesses = "";

    public void Initialize(IGameSessionService sessionService)
    {
        _sessionService = sessionService;
        _sessionService.SessionChanged += OnSessionChanged;
        RefreshProcessList();
        StatusText = "Listening for process changes...";
        // Starts after 2000 ms and repeats every 2000 ms. The timer callback runs off the UI
        // thread, so it posts the refresh instead of calling it directly.
        _refreshTimer = new System.Threading.Timer(_ => Dispatcher.UIThread.Post(RefreshProcessList), null, 2000, 2000);
    }

    private void OnSessionChanged(TalroRio.Horizon.Domain.ClientModels.GameSession session)
    {
        Dispatcher.UIThread.Post(RefreshProcessList);
    }

    private void RefreshProcessList()
    {
        if (_sessionService == null) return;

        // The list is rebuilt from scratch each time rather than diffed. The refresh only runs
        // through Dispatcher posts, so this collection is changed only on the UI thread.
        TrackedProcesses.Clear();
        var patternNames = new List<string>();

        foreach (var session in _sessionService.ActiveSessions)
        {
            var mainName = GetProcessName(session.MainProcessId);
            // Only main-process names become patterns; sibling names are listed but never matched
            // against. A main process that has exited contributes its "PID n (exited)" text here.
            patternNames.Add(mainName);
            TrackedProcesses.Add(new TrackedProcessInfo
            {
                ProcessId = session.MainProcessId,
                ProcessName = mainName,
                ClientName = session.Client?.ClientName ?? "Unknown",
                StartTime = session.StartTime,
                IsMainProcess = true
            });

            foreach (var sid in session.SiblingProcessIds)
            {
                var name = GetProcessName(sid);
                TrackedProcesses.Add(new TrackedProcessInfo
                {
                    ProcessId = sid,
                    ProcessName = name,
                    ClientName = session.Client?.ClientName ?? "Unknown",
                    StartTime = session.StartTime,
                    IsMainProcess = false
                });
            }
        }

        ProcessCount = TrackedProcesses.Count;

        // Distinct collapses repeats, so two sessions whose main processes are both named "game"
        // give "Pattern: game".
        TrackingPattern = patternNames.Count > 0
            ? $"Pattern: {string.Join(", ", patternNames.Distinct())}"
            : "No pattern";

        if (patternNames.Count > 0)
        {
            var systemMatches = FindSystemProcessesMatchingPattern(patternNames);
            SystemProcesses = systemMatches.Count > 0
                ? $"System matches: {string.Join(", ", systemMatches.Select(p => $"{p.name}({p.pid})"))}"
                : "No system matches found";
        }
        else
        {
            SystemProcesses = "";
        }

        // For example, two sessions with one sibling each give "2 session(s), 4 process(es)".
        StatusText = _sessionService.ActiveSessions.Count == 0
            ? "No active sessions"
            : $"{_sessionService.ActiveSessions.Count} session(s), {ProcessCount} process(es)";
    }

    private List<(string name, int pid)> FindSystemProcessesMatchingPattern(List<string> patterns)
    {
        var matches = new List<(string, int)>();
        try
        {
            foreach (var proc in Process.GetProcesses())
            {
                try
                {
                    foreach (var pattern in patterns)
                    {
                        // The match works both ways, ignoring case. Pattern "game" matches process
                        // "gameHelper", and pattern "gameClient" matches process "game". The break
                        // adds each process at most once even when several patterns match.
                        if (proc.ProcessName.Contains(pattern, StringComparison.OrdinalIgnoreCase) ||
                            pattern.Contains(proc.ProcessName, StringComparison.OrdinalIgnoreCase))
                        {
                            matches.Add((proc.ProcessName, proc.Id));
                            break;
                        }
                    }
                }
                catch { }
            }
        }
        catch { }
        return matches;
    }

    private string GetProcessName(int pid)
    {
        // Falls back to a label when the pid no longer resolves to a readable process.
        try { return Process.GetProcessById(pid).ProcessName; }
        catch { return $"PID {pid} (exited)"; }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// One row per tracked process. StartTime and ClientName are copied from the owning session, not
/// read from the process.
/// </summary>
public class TrackedProcessInfo
{
    public int ProcessId { get; set; }
    public string ProcessName { get; set; } = "";
    public string ClientName { get; set; } = "";
    public DateTime StartTime { get; set; }
    public bool IsMainProcess { get; set; }
}
