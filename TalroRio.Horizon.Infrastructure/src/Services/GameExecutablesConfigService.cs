using System.Text.Json;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// The list of game executable names that session discovery looks at, kept in
/// ApplicationData/TalroRio/game-executables.json. An empty list (the default) filters nothing.
/// </summary>
public class GameExecutablesConfigService(ILoggingService logger) : IGameExecutablesConfigService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRio", "game-executables.json");

    public GameExecutablesConfig Config { get; private set; } = new();

    public async Task LoadAsync()
    {
        if (!File.Exists(_path))
            return;
        try
        {
            await using var stream = File.OpenRead(_path);
            Config = await JsonSerializer.DeserializeAsync<GameExecutablesConfig>(stream) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            logger.LogError("EXE-CONFIG", "Failed to read " + _path, ex);
        }
    }

    public async Task SaveAsync()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(Config, JsonOptions));
    }

    /// <summary>
    /// Names match without case and with or without ".exe", so "game" matches "Game.exe".
    /// </summary>
    public bool IsKnownExecutable(string processName)
        => Config.KnownExecutables.Count == 0
           || Config.KnownExecutables.Any(name => string.Equals(
                  Path.GetFileNameWithoutExtension(name), Path.GetFileNameWithoutExtension(processName), StringComparison.OrdinalIgnoreCase));
}
