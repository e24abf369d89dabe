using System.Runtime.InteropServices;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// 7-Zip is looked for on PATH under the names the 7-Zip packages install (Windows also tries
/// the app folder and the 7-Zip install folders); callers take the first candidate that exists.
/// </summary>
public class PlatformService : IPlatformService
{
    public OSPlatform CurrentPlatform => IsWindows ? OSPlatform.Windows : IsMacOS ? OSPlatform.OSX : OSPlatform.Linux;
    public bool IsWindows => OperatingSystem.IsWindows();
    public bool IsMacOS => OperatingSystem.IsMacOS();
    public bool IsLinux => OperatingSystem.IsLinux();
    public string PlatformName => IsWindows ? "Windows" : IsMacOS ? "macOS" : "Linux";

    public string[] Get7ZipExecutablePaths()
    {
        string[] names = IsWindows ? [ "7z.exe" ] : [ "7zz", "7z", "7za" ];
        var folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
        if (IsWindows)
        {
            folders.Insert(0, AppContext.BaseDirectory);
            folders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "7-Zip"));
            folders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "7-Zip"));
        }
        return folders.SelectMany(folder => names.Select(name => Path.Combine(folder, name))).ToArray();
    }

    public string Get7ZipErrorMessage() => IsWindows
        ? "Please install 7-Zip from https://www.7-zip.org."
        : IsMacOS
            ? "Please install 7-Zip (brew install sevenzip)."
            : "Please install 7-Zip (sudo apt-get install 7zip, or p7zip-full).";
}
