using System.Text;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Appends every entry, one line each (the exception's text after it), to
/// ApplicationData/Primal/logs/launcher.log beside the crash log, and echoes it to the console.
/// A failed write is dropped: logging never throws.
/// </summary>
public class FileLoggingService : ILoggingService
{
    private readonly object _lock = new();
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Primal", "logs", "launcher.log");

    public void LogInfo(string component, string message) => Write("INFO", component, message, null);
    public void LogWarning(string component, string message) => Write("WARN", component, message, null);
    public void LogError(string component, string message, Exception? exception = null) => Write("ERROR", component, message, exception);
    public void LogDebug(string component, string message) => Write("DEBUG", component, message, null);

    private void Write(string level, string component, string message, Exception? exception)
    {
        var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] [{component}] {message}";
        if (exception != null)
            line += Environment.NewLine + exception;
        Console.WriteLine(line);
        try
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.AppendAllText(_path, line + Environment.NewLine, Encoding.UTF8);
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
