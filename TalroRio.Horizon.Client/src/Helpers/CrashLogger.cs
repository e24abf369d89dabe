/*
 * Appends timestamped crash entries to crash.log under the roaming application data folder. Each
 * entry holds the exception type, message and stack trace, plus the same for every inner
 * exception. Any failure while building or writing the entry is swallowed, so a call from an
 * unhandled-exception path cannot throw.
 */
using System;
using System.IO;
using System.Text;

namespace TalroRio.Horizon.Client.Helpers;

public static class CrashLogger
{
    private static readonly object _lock = new();
    private static readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Primal", "logs", "crash.log");

    public static void Write(string message, Exception? ex = null, bool terminating = false)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var sb = new StringBuilder();
            // The prefix uses local time to the millisecond, and terminating entries get an extra
            // tag.
            sb.Append('[').Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append("] ");
            if (terminating) sb.Append("[TERMINATING] ");
            sb.AppendLine(message);
            if (ex != null)
            {
                sb.Append("  ").Append(ex.GetType().FullName).Append(": ").AppendLine(ex.Message);
                if (ex.StackTrace != null) sb.AppendLine(ex.StackTrace);
                // Walks the whole InnerException chain and indents each level with "Inner".
                for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    sb.Append("  Inner ").Append(inner.GetType().FullName).Append(": ").AppendLine(inner.Message);
                    if (inner.StackTrace != null) sb.AppendLine(inner.StackTrace);
                }
            }
            // The entry is built before taking the lock, and the lock keeps appends from
            // concurrent threads in this process from interleaving.
            lock (_lock)
            {
                File.AppendAllText(_path, sb.ToString(), Encoding.UTF8);
            }
        }
        catch { }
    }
}
