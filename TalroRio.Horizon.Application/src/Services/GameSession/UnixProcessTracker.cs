namespace TalroRio.Horizon.Application.Services.GameSession;

/// <summary>
/// Finds children through /proc/&lt;pid&gt;/stat, whose fourth field is the parent id. Where there
/// is no /proc (macOS) only the processes handed to StartTracking are followed.
/// </summary>
public class UnixProcessTracker(ILoggingService logger) : ProcessTracker(logger)
{
    protected override IEnumerable<int> GetChildProcessIds(int parentId)
    {
        if (!Directory.Exists("/proc")) yield break;
        foreach (var directory in Directory.EnumerateDirectories("/proc"))
        {
            if (!int.TryParse(Path.GetFileName(directory), out var processId)) continue;
            string stat;
            try { stat = File.ReadAllText(Path.Combine(directory, "stat")); }
            catch (IOException) { continue; }
            // The name in brackets may hold spaces, so the fields are read after the last ')':
            // state, then the parent id.
            var fields = stat[(stat.LastIndexOf(')') + 2)..].Split(' ');
            if (fields.Length > 1 && fields[1] == parentId.ToString()) yield return processId;
        }
    }
}
