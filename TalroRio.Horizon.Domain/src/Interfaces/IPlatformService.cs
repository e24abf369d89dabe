using System.Runtime.InteropServices;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// Provides cross-platform platform detection and abstraction.
/// </summary>
public interface IPlatformService
{
    /// <summary>
    /// Gets the current operating system platform.
    /// </summary>
    OSPlatform CurrentPlatform { get; }

    /// <summary>
    /// Gets whether the current platform is Windows.
    /// </summary>
    bool IsWindows { get; }

    /// <summary>
    /// Gets whether the current platform is macOS.
    /// </summary>
    bool IsMacOS { get; }

    /// <summary>
    /// Gets whether the current platform is Linux.
    /// </summary>
    bool IsLinux { get; }

    /// <summary>
    /// Gets platform-specific 7-Zip executable paths.
    /// </summary>
    string[] Get7ZipExecutablePaths();

    /// <summary>
    /// Gets platform-specific error message for 7-Zip not found.
    /// </summary>
    string Get7ZipErrorMessage();

    /// <summary>
    /// Gets a user-friendly platform name.
    /// </summary>
    string PlatformName { get; }
}
