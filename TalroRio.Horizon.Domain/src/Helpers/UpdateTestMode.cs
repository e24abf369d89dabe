/*
 * Reads environment variables that switch update handling into a local test mode. Local test mode
 * needs both a non-blank version override and a test update path that resolves to an existing
 * file.
 */
using System;
using System.IO;

namespace TalroRio.Horizon.Domain.Helpers;

public static class UpdateTestMode
{
    public const string VersionOverrideEnvVar = "TALRORIO_VERSION_OVERRIDE";
    public const string TestUpdatePathEnvVar = "TALRORIO_TEST_UPDATE_PATH";
    public const string TestUpdateVersionEnvVar = "TALRORIO_TEST_UPDATE_VERSION";

    public static string? GetVersionOverride()
    {
        var raw = Environment.GetEnvironmentVariable(VersionOverrideEnvVar);
        // A whitespace-only value counts as unset; any other value comes back trimmed.
        return string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
    }

    public static string? GetTestUpdatePath()
    {
        var raw = Environment.GetEnvironmentVariable(TestUpdatePathEnvVar);
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        raw = raw.Trim();

        // If it's already an absolute path, return as-is
        if (Path.IsPathRooted(raw) && File.Exists(raw))
            return raw;

        // Resolve relative to various base directories
        var bases = new[]
        {
            AppContext.BaseDirectory,
            Environment.CurrentDirectory,
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..")),
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."))
        };

        // Bases are tried in order, and the first one whose combined path is an existing file
        // wins.
        foreach (var baseDir in bases)
        {
            // GetFullPath can throw on malformed input; the catch skips only that base and moves
            // on to the next one.
            try
            {
                // A rooted raw value that failed the earlier check makes Combine return it
                // unchanged, so each base checks the same missing file.
                var candidate = Path.GetFullPath(Path.Combine(baseDir, raw));
                if (File.Exists(candidate))
                    return candidate;
            }
            catch
            {
                // Ignore path resolution errors
            }
        }

        // This path may not exist, so a caller has to check it again, as IsLocalTestModeActive
        // does.
        return raw; // Return original if we can't find it (for error messages)
    }

    public static string GetTestUpdateVersion()
    {
        var raw = Environment.GetEnvironmentVariable(TestUpdateVersionEnvVar);
        // An unset or blank variable falls back to 99.0.0.
        return string.IsNullOrWhiteSpace(raw) ? "99.0.0" : raw.Trim();
    }

    public static bool IsVersionOverrideActive => !string.IsNullOrWhiteSpace(GetVersionOverride());

    public static bool IsLocalTestModeActive
    {
        get
        {
            if (!IsVersionOverrideActive)
                return false;

            var testPath = GetTestUpdatePath();
            // A value returned unresolved at the end of GetTestUpdatePath fails this File.Exists
            // check, so test mode stays off.
            return !string.IsNullOrWhiteSpace(testPath) && File.Exists(testPath);
        }
    }

}
