using System.Diagnostics;

namespace TalroRio.Horizon.Application.Services.GameSession;

/// <summary>
/// Polls once a second: children of tracked processes join the tracked set (ChildProcessStarted),
/// exited ones leave it (ProcessExited), and AllProcessesExited fires once when none is left.
/// The platform trackers say only how a process's children are found.
/// </summary>
public abstract class ProcessTracker(ILoggingService logger) : IProcessTracker
{
    /// <summary>
    /// Guarded by its own lock. Every read and write of the set and of _timer happens inside lock
    /// (_tracked).
    /// </summary>
    private readonly HashSet<int> _tracked = [];
    private Timer? _timer;

    public event Action<int>? ChildProcessStarted;
    public event Action<int>? ProcessExited;
    public event Action? AllProcessesExited;

    public IReadOnlyCollection<int> TrackedProcessIds
    {
        // Returns a copy made under the lock, so callers can enumerate it while a poll changes the
        // set.
        get { lock (_tracked) return _tracked.ToList(); }
    }

    public void StartTracking(int processId)
    {
        lock (_tracked)
        {
            _tracked.Add(processId);
            _timer ??= new Timer(_ => Poll(), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }
    }

    public void StopTracking()
    {
        lock (_tracked)
        {
            _timer?.Dispose();
            _timer = null;
            _tracked.Clear();
        }
    }

    public void Dispose() => StopTracking();

    protected abstract IEnumerable<int> GetChildProcessIds(int parentId);

    private void Poll()
    {
        List<int> exited, started;
        bool allExited;
        lock (_tracked)
        {
            // A callback already queued when StopTracking or the last exit disposed the timer ends
            // here.
            if (_timer == null) return;
            exited = _tracked.Where(pid => !IsRunning(pid)).ToList();
            _tracked.ExceptWith(exited);
            // The children are buffered with ToList before adding, because adding to _tracked
            // while SelectMany enumerates it would throw. Where(_tracked.Add) keeps only ids that
            // were not already tracked, so each child is reported once.
            started = _tracked.SelectMany(GetChildProcessIds).ToList().Where(_tracked.Add).ToList();
            allExited = _tracked.Count == 0;
            if (allExited)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
        // Events are raised outside the lock, so a slow handler does not block StartTracking or
        // TrackedProcessIds.
        foreach (var pid in started)
        {
            logger.LogDebug("TRACK", $"Child process {pid} found");
            ChildProcessStarted?.Invoke(pid);
        }
        exited.ForEach(pid => ProcessExited?.Invoke(pid));
        if (allExited) AllProcessesExited?.Invoke();
    }

    private static bool IsRunning(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            return !process.HasExited;
        }
        catch (ArgumentException)
        {
            // GetProcessById throws ArgumentException when no process has this id, which counts as
            // exited.
            return false;
        }
    }
}
