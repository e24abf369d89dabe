/*
 * Keeps a registry of running game sessions, each pairing a launched client and its main process
 * id with its own platform-specific process tracker. Tracker events flow back into the handlers,
 * which record extra process ids on the session and end the session once the tracker reports that
 * all of its processes have exited. Sessions can also be created by scanning the OS process list
 * for executables under configured client folders. They can be ended by killing their processes,
 * either per session or by game type. Both dictionaries are shared between callers and tracker
 * callbacks and are guarded by _lock. Ending a session raises SessionEnded and then SessionChanged
 * with null.
 */
using System.Diagnostics;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.GameSession;

/// <summary>
/// Tracks game client processes and sessions.
/// Platform-specific process tracking is delegated to IProcessTracker implementations.
/// </summary>
public class GameSessionService : IGameSessionService, IDisposable
{
    /// <summary>
    /// Running sessions keyed by SessionId. Every session added in StartSession gets a tracker
    /// under the same key in _processTrackers, and StopSessionInternal removes both entries.
    /// </summary>
    private readonly Dictionary<Guid, Domain.ClientModels.GameSession> _sessions = [];
    private readonly Dictionary<Guid, IProcessTracker> _processTrackers = [];
    private readonly ILoggingService _logger;
    private readonly IGameExecutablesConfigService _executablesConfig;
    /// <summary>
    /// The factory is called once per session, so no two sessions share a tracker. Windows or Unix
    /// is chosen at call time through OperatingSystem.IsWindows.
    /// </summary>
    private readonly Func<IProcessTracker> _processTrackerFactory;
    private readonly object _lock = new();
    /// <summary>
    /// Dispose sets this flag. StartSession is the only member that checks it.
    /// </summary>
    private bool _disposed;

    public GameSessionService(ILoggingService logger, IGameExecutablesConfigService executablesConfig)
    {
        _logger = logger;
        _executablesConfig = executablesConfig;

        // Factory that creates the appropriate tracker for the current platform
        _processTrackerFactory = () =>
        {
            if (OperatingSystem.IsWindows())
                return new WindowsProcessTracker(logger);
            else            
                return new UnixProcessTracker(logger);            
        };
    }

    #region IGameSessionService Implementation

    public IReadOnlyCollection<Domain.ClientModels.GameSession> ActiveSessions
    {
        get
        {
            lock (_lock)
            {
                // Copies the running sessions into a new list while the lock is held, so callers
                // can enumerate the result after the dictionary changes. The session objects
                // themselves are shared and may still be mutated by tracker callbacks.
                return _sessions.Values.Where(s => s.IsRunning).ToList().AsReadOnly();
            }
        }
    }

    public bool IsGameRunning
    {
        get
        {
            lock (_lock)
            {
                return _sessions.Values.Any(s => s.IsRunning);
            }
        }
    }

    public event Action<Domain.ClientModels.GameSession>? SessionChanged;
    public event Action<GameSessionResult>? SessionEnded;

    public Domain.ClientModels.GameSession StartSession(PrimalClient client, int mainProcessId)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(GameSessionService));

        var session = new Domain.ClientModels.GameSession
        {
            Client = client,
            MainProcessId = mainProcessId,
            StartTime = DateTime.UtcNow
        };

        // The tracker is created outside the lock. Session and tracker are then registered
        // together under the lock, which keeps the two dictionaries aligned.
        var tracker = _processTrackerFactory();

        lock (_lock)
        {
            // The session is registered before tracking starts, so callbacks raised as soon as
            // StartTracking runs can already find it by id.
            _sessions[session.SessionId] = session;
            _processTrackers[session.SessionId] = tracker;
        }

        // Wire up tracker events
        tracker.ChildProcessStarted += (childPid) => OnChildProcessStarted(session.SessionId, childPid);
        // The handlers capture the session id rather than the session object. Events that arrive
        // after the session has been removed find nothing in _sessions and do nothing.
        tracker.ProcessExited += (pid) => OnProcessExited(session.SessionId, pid);
        tracker.AllProcessesExited += () => OnAllProcessesExited(session.SessionId);

        // Start tracking
        tracker.StartTracking(mainProcessId);

        _logger.LogInfo("GameSession", $"Session started for {client.ClientName} [GameType: {client.GameType}] (PID: {mainProcessId})");
        // Raised outside the lock, after tracking has begun.
        SessionChanged?.Invoke(session);

        return session;
    }

    public void StopSession(Guid sessionId)
    {
        lock (_lock)
        {
            // Unknown ids are ignored. StopSessionInternal runs with the lock held, so
            // SessionEnded and SessionChanged subscribers also run inside it.
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                StopSessionInternal(sessionId, session);
            }
        }
    }

    public IReadOnlyCollection<Domain.ClientModels.GameSession> GetSessionsByGameType(string gameType)
    {
        lock (_lock)
        {
            // Only running sessions count, and the game type match ignores case, the same way as
            // IsGameTypeRunning and StopSessionsByGameTypeAsync.
            return _sessions.Values
                .Where(s => s.IsRunning && string.Equals(s.Client.GameType, gameType, StringComparison.OrdinalIgnoreCase))
                .ToList()
                .AsReadOnly();
        }
    }

    public async Task<int> StopSessionsByGameTypeAsync(string gameType)
    {
        _logger.LogInfo("GameSession", $"Stopping all sessions for gameType: {gameType}");

        List<Domain.ClientModels.GameSession> sessionsToStop;
        // Matching sessions are copied under the lock and killed outside it, because C# does not
        // allow await inside a lock block.
        lock (_lock)
        {
            sessionsToStop = _sessions.Values
                .Where(s => s.IsRunning && string.Equals(s.Client.GameType, gameType, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        if (sessionsToStop.Count == 0)
        {
            _logger.LogInfo("GameSession", $"No active sessions found for gameType: {gameType}");
            return 0;
        }

        _logger.LogInfo("GameSession", $"Found {sessionsToStop.Count} session(s) to stop for gameType: {gameType}");

        var stoppedCount = 0;
        // A session that throws is logged and skipped, so stoppedCount counts only sessions whose
        // kill and stop both completed. Per-process kill errors are already caught inside
        // KillSessionProcessesAsync.
        foreach (var session in sessionsToStop)
        {
            try
            {
                await KillSessionProcessesAsync(session);
                
                lock (_lock)
                {
                    StopSessionInternal(session.SessionId, session);
                }
                stoppedCount++;
            }
            catch (Exception ex)
            {
                _logger.LogError("GameSession", $"Error stopping session {session.SessionId} for {session.Client.ClientName}: {ex.Message}", ex);
            }
        }

        _logger.LogInfo("GameSession", $"Stopped {stoppedCount} session(s) for gameType: {gameType}");
        return stoppedCount;
    }

    public bool IsGameTypeRunning(string gameType)
    {
        lock (_lock)
        {
            return _sessions.Values.Any(s =>
                s.IsRunning && string.Equals(s.Client.GameType, gameType, StringComparison.OrdinalIgnoreCase));
        }
    }

    private async Task KillSessionProcessesAsync(Domain.ClientModels.GameSession session)
    {
        // The main id and the current sibling ids are copied into a new list first. ProcessExited
        // callbacks that remove siblings during the kills therefore do not change the list being
        // enumerated.
        var processIds = new List<int> { session.MainProcessId };
        processIds.AddRange(session.SiblingProcessIds);

        _logger.LogInfo("GameSession", $"Killing {processIds.Count} process(es) for session {session.SessionId}");

        foreach (var pid in processIds)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, and the
                // first catch treats this as already exited.
                var process = Process.GetProcessById(pid);
                if (!process.HasExited)
                {
                    _logger.LogInfo("GameSession", $"Killing process {pid}");
                    // entireProcessTree also ends the descendants of the process. The wait is
                    // capped at 5 seconds, and a timeout surfaces as TimeoutException, which the
                    // general catch logs as a warning before moving on to the next id.
                    process.Kill(entireProcessTree: true);
                    await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(5));
                }
            }
            catch (ArgumentException)
            {
                // Process already exited
                _logger.LogDebug("GameSession", $"Process {pid} already exited");
            }
            catch (Exception ex)
            {
                _logger.LogWarning("GameSession", $"Error killing process {pid}: {ex.Message}");
            }
        }
    }

    private void StopSessionInternal(Guid sessionId, Domain.ClientModels.GameSession session)
    {
        // Callers must hold _lock. A session that is not running returns here and stays in
        // _sessions.
        if (!session.IsRunning)
            return;

        // Stop process tracking
        if (_processTrackers.TryGetValue(sessionId, out var tracker))
        {
            // The tracker is stopped and disposed before the end time is set. Its entry is then
            // dropped, so Dispose does not dispose it a second time.
            tracker.StopTracking();
            tracker.Dispose();
            _processTrackers.Remove(sessionId);
        }

        session.EndTime = DateTime.UtcNow;

        // A null ClientName is reported as Unknown in the result.
        var result = new GameSessionResult(
            session.SessionId,
            session.Client.ClientName ?? "Unknown",
            session.StartTime,
            session.EndTime.Value,
            session.Duration
        );

        _logger.LogInfo("GameSession", $"Session ended for {result.ClientName} [GameType: {session.Client.GameType}]. Duration: {FormatDuration(result.Duration)}");

        _sessions.Remove(sessionId);

        SessionEnded?.Invoke(result);
        // A null argument signals that a session ended, so subscribers must handle null even
        // though the event type is non-nullable.
        SessionChanged?.Invoke(null!);
    }

    #endregion

    #region Event Handlers

    private void OnChildProcessStarted(Guid sessionId, int childPid)
    {
        // Records a newly reported process id as a sibling. Duplicate ids, and ids for sessions
        // that were already removed, are ignored and raise no event.
        Domain.ClientModels.GameSession? session = null;
        lock (_lock)
        {
            if (_sessions.TryGetValue(sessionId, out var existing))
            {
                if (!existing.SiblingProcessIds.Contains(childPid))
                {
                    existing.SiblingProcessIds.Add(childPid);
                    _logger.LogInfo("GameSession", $"Sibling process {childPid} added to session for {existing.Client.ClientName}");
                    session = existing;
                }
            }
        }
        // Invoke OUTSIDE the lock
        if (session != null)
        {
            SessionChanged?.Invoke(session);
        }
    }

    private void OnProcessExited(Guid sessionId, int processId)
    {
        lock (_lock)
        {
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                // Only sibling ids are removed, so an exit of the main process changes nothing
                // here and no SessionChanged is raised. Ending the session is left to
                // AllProcessesExited.
                session.SiblingProcessIds.Remove(processId);
                _logger.LogDebug("GameSession", $"Process {processId} exited from session {sessionId}");
            }
        }
    }

    private void OnAllProcessesExited(Guid sessionId)
    {
        _logger.LogInfo("GameSession", $"All processes exited for session {sessionId}");

        lock (_lock)
        {
            // The lookup by id makes this a no-op once the session has already been stopped and
            // removed.
            if (_sessions.TryGetValue(sessionId, out var session))
            {
                StopSessionInternal(sessionId, session);
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Whole hours come from TotalHours, while minutes and seconds come from the components. For
    /// example, 3723 s gives 1h 2m 3s, 26 h 5 min gives 26h 5m 0s, 90 s gives 1m 30s and 45 s gives
    /// 45s. Fractions of a second are dropped.
    /// </summary>
    private static string FormatDuration(TimeSpan duration)
    {
        if (duration.TotalHours >= 1)
            return $"{(int)duration.TotalHours}h {duration.Minutes}m {duration.Seconds}s";
        if (duration.TotalMinutes >= 1)
            return $"{duration.Minutes}m {duration.Seconds}s";
        return $"{duration.Seconds}s";
    }

    #endregion

    #region Discovery

    /// <summary>
    /// Discovers existing game client processes based on configured client paths.
    /// Creates sessions for any processes found running from known client folders.
    /// </summary>
    public async Task<int> DiscoverExistingSessionsAsync(IEnumerable<PrimalClient> clients)
    {
        // Folder keys are full paths with trailing separators trimmed and compared ignoring case.
        // For example, /games/a/ and /Games/A collapse into one key, and only the first client
        // configured for that folder is kept.
        var clientsList = clients.ToList();
        
        // Build lookup from normalized client path -> client info (for matching process paths)
        var clientsByFolder = clientsList
            .Where(c => !string.IsNullOrEmpty(c.ClientPath))
            .GroupBy(
                c => Path.GetFullPath(c.ClientPath!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => g.First(),
                StringComparer.OrdinalIgnoreCase
            );

        if (clientsByFolder.Count == 0)
        {
            _logger.LogInfo("GameSession", "No client paths configured, skipping process discovery");
            return 0;
        }

        // KnownExecutables is only counted and logged here. The per-process filter is the
        // IsKnownExecutable call inside the scan.
        var executableCount = _executablesConfig.Config.KnownExecutables.Count;
        if (executableCount > 0)
        {
            _logger.LogInfo("GameSession", $"Filtering by {executableCount} known executable(s): [{string.Join(", ", _executablesConfig.Config.KnownExecutables)}]");
        }
        else
        {
            _logger.LogInfo("GameSession", $"No executable filter configured - scanning all processes");
        }

        _logger.LogInfo("GameSession", $"Discovering existing game processes from {clientsByFolder.Count} client folder(s)...");

        // Scan ALL running processes once, group by matching client
        var matchedProcesses = await Task.Run(() =>
        {
            // Runs on a thread-pool thread because listing every process and reading its main
            // module is blocking work. Each process is disposed in the finally block, including
            // those skipped by continue.
            var matched = new Dictionary<PrimalClient, List<(int pid, string name, string path)>>();

            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    // If known executables defined, only consider those
                    if (!_executablesConfig.IsKnownExecutable(process.ProcessName))
                        continue;

                    string? processPath = null;
                    // Reading MainModule can throw for processes the caller may not inspect or
                    // that have already exited, and such processes are skipped.
                    try { processPath = process.MainModule?.FileName; }
                    catch { continue; }

                    if (string.IsNullOrEmpty(processPath))
                        continue;

                    var normalizedPath = Path.GetFullPath(processPath);

                    // The separator is appended to the folder before the prefix test, so folder
                    // /games/a matches /games/a/x but not /games/ab/x. When folders are nested,
                    // the first matching folder in dictionary order wins.
                    foreach (var (folderPath, client) in clientsByFolder)
                    {
                        // Check if process is running from this client folder
                        if (!normalizedPath.StartsWith(folderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                            !normalizedPath.StartsWith(folderPath + Path.AltDirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Process ids are grouped per client object taken from clientsByFolder, so
                        // each configured folder yields at most one list.
                        if (!matched.TryGetValue(client, out var list))
                        {
                            list = new List<(int, string, string)>();
                            matched[client] = list;
                        }

                        list.Add((process.Id, process.ProcessName, normalizedPath));
                        break; // process matched a client - stop scanning client folders
                    }
                }
                catch
                {
                    // Access denied or process has exited
                }
                finally
                {
                    process.Dispose();
                }
            }

            return matched;
        });

        if (matchedProcesses.Count == 0)
        {
            _logger.LogInfo("GameSession", "No existing game processes found");
            return 0;
        }

        var createdCount = 0;

        foreach (var (client, processes) in matchedProcesses)
        {
            // Check if there's already a session for this client
            lock (_lock)
            {
                // Raw ClientPath strings are compared ignoring case but without normalization. The
                // process id overlap check below is a second guard for sessions this comparison
                // misses.
                if (_sessions.Values.Any(s =>
                    s.IsRunning && s.Client.ClientPath != null && client.ClientPath != null &&
                    string.Equals(s.Client.ClientPath, client.ClientPath, StringComparison.OrdinalIgnoreCase)))
                {
                    _logger.LogInfo("GameSession", $"Skipping client '{client.ClientName}' - already has an active session");
                    continue;
                }
            }

            // Build a set of raw PIDs for this client (before session wrapping)
            var discoveredPids = processes.Select(p => p.pid).ToHashSet();

            // Safety net: skip if any of these PIDs are already tracked in another session
            lock (_lock)
            {
                // The client is skipped if any discovered id is already the main or a sibling
                // process of a running session, so discovery does not put a process into a second
                // session.
                bool anyPidAlreadyTracked = _sessions.Values.Any(s =>
                    s.IsRunning && (discoveredPids.Contains(s.MainProcessId) ||
                                    s.SiblingProcessIds.Any(pid => discoveredPids.Contains(pid))));

                if (anyPidAlreadyTracked)
                {
                    _logger.LogInfo("GameSession", $"Skipping client '{client.ClientName}' - process(es) already tracked in another session");
                    continue;
                }
            }

            // Create a session for the first process found, add others as siblings
            var mainProcess = processes[0];
            _logger.LogInfo("GameSession", $"Discovered {processes.Count} process(es) for client '{client.ClientName}' [GameType: {client.GameType}]");
            foreach (var (pid, name, path) in processes)
            {
                _logger.LogInfo("GameSession", $"  - {name} (PID: {pid}, Path: {path})");
            }

            // The first process found becomes the main process. StartSession starts tracking it
            // and raises SessionChanged before the siblings below are added, and no further
            // SessionChanged is raised for them.
            var session = StartSession(client, mainProcess.pid);

            // Add other processes as siblings (same as child process handling in a proper game launch)
            for (int i = 1; i < processes.Count; i++)
            {
                var siblingPid = processes[i].pid;
                // Each new sibling id is recorded on the session and also passed to the session's
                // tracker through StartTracking.
                if (!session.SiblingProcessIds.Contains(siblingPid))
                {
                    session.SiblingProcessIds.Add(siblingPid);
                    // Also start tracking exit for sibling process
                    if (_processTrackers.TryGetValue(session.SessionId, out var tracker))
                    {
                        tracker.StartTracking(siblingPid);
                    }
                }
            }

            // Counted once per client, however many processes it has.
            createdCount++;
        }

        _logger.LogInfo("GameSession", $"Created {createdCount} session(s) from discovered processes");
        return createdCount;
    }

    #endregion

    #region Kill

    /// <summary>
    /// Kills all running processes from client paths matching the specified game type
    /// and stops their sessions.
    /// </summary>
    public async Task<int> KillProcessesByExecutablePathAsync(string gameType, IEnumerable<PrimalClient> clients)
    {
        // Get client paths for the specified game type
        var clientPaths = clients
            .Where(c => string.Equals(c.GameType, gameType, StringComparison.OrdinalIgnoreCase))
            .Where(c => !string.IsNullOrEmpty(c.ClientPath))
            .Select(c => Path.GetFullPath(c.ClientPath!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
            .ToList();

        if (clientPaths.Count == 0)
        {
            _logger.LogInfo("GameSession", $"No client paths found for gameType: {gameType}");
            return 0;
        }

        _logger.LogInfo("GameSession",
            $"Searching for processes in {clientPaths.Count} client folder(s) for gameType: {gameType}");

        foreach (var path in clientPaths)
        {
            _logger.LogInfo("GameSession", $"  - {path}");
        }

        // Unlike discovery, this scan applies no known-executable filter and runs on the calling
        // thread. It collects every process whose module path lies under a folder of this game
        // type.
        var killedCount = 0;
        var processesToKill = new List<(int pid, string name, string path)>();

        // First, collect all processes that match client paths
        foreach (var process in Process.GetProcesses())
        {
            try
            {
                string? processPath = null;

                // This can throw exceptions for some processes without module access
                try
                {
                    processPath = process.MainModule?.FileName;
                }
                catch
                {
                    // Skip processes we can't access
                    continue;
                }

                if (!string.IsNullOrEmpty(processPath))
                {
                    // Normalize the process path for comparison
                    var normalizedProcessPath = Path.GetFullPath(processPath);

                    // Check if the process executable is within any of the client folders
                    foreach (var clientPath in clientPaths)
                    {
                        // This uses the same separator-appended prefix test as discovery, so a
                        // folder whose name merely starts with the client folder name is not
                        // matched.
                        if (normalizedProcessPath.StartsWith(clientPath + Path.DirectorySeparatorChar,
                                StringComparison.OrdinalIgnoreCase) ||
                            normalizedProcessPath.StartsWith(clientPath + Path.AltDirectorySeparatorChar,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            processesToKill.Add((process.Id, process.ProcessName, normalizedProcessPath));
                            break; // No need to check other client paths
                        }
                    }
                }
            }
            catch
            {
                // Access denied or process has exited
            }
            finally
            {
                process.Dispose();
            }
        }

        if (processesToKill.Count == 0)
        {
            _logger.LogInfo("GameSession", $"No matching processes found for gameType: {gameType}");
            return 0;
        }

        _logger.LogInfo("GameSession", $"Found {processesToKill.Count} process(es) to kill for gameType: {gameType}");

        // Kill all matching processes
        foreach (var (pid, name, path) in processesToKill)
        {
            // Processes that exited after the scan raise ArgumentException and are not counted.
            // killedCount grows only after both the kill and a wait of up to 5 seconds succeed, so
            // a timeout is logged as a warning and not counted.
            try
            {
                var process = Process.GetProcessById(pid);
                if (!process.HasExited)
                {
                    _logger.LogInfo("GameSession", $"Killing process: {name} (PID: {pid}, Path: {path})");
                    process.Kill(entireProcessTree: true);
                    await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(5));
                    killedCount++;
                }
            }
            catch (ArgumentException)
            {
                // Process already exited
                _logger.LogDebug("GameSession", $"Process {pid} already exited");
            }
            catch (Exception ex)
            {
                _logger.LogWarning("GameSession", $"Error killing process {pid}: {ex.Message}");
            }
        }

        // Also stop any sessions for this gameType (session tracking cleanup)
        var sessionsStopped = await StopSessionsByGameTypeAsync(gameType);

        // The sessions for this game type are stopped after the kills, and
        // StopSessionsByGameTypeAsync kills each session's recorded ids again, logging ids that
        // are already gone at debug level. The return value counts killed processes only, not
        // stopped sessions.
        _logger.LogInfo("GameSession", $"Killed {killedCount} process(es) and stopped {sessionsStopped} session(s) for gameType: {gameType}");
        return killedCount;
    }

    #endregion

    public void Dispose()
    {
        if (_disposed)
            return;

        // The flag is set before the lock is taken, so StartSession calls made after this point
        // throw.
        _disposed = true;

        lock (_lock)
        {
            // Stop all sessions and their trackers
            foreach (var kvp in _sessions.ToList())
            {
                // Iterates a copy because StopSessionInternal removes entries from _sessions.
                // Sessions that are not running stay in place until the Clear below, and their
                // trackers are disposed by the following loop.
                StopSessionInternal(kvp.Key, kvp.Value);
            }

            // Dispose any remaining trackers
            foreach (var tracker in _processTrackers.Values)
            {
                tracker.Dispose();
            }
            _processTrackers.Clear();
            _sessions.Clear();
        }
    }
}
