using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Infrastructure.Helpers;
using TalroRio.Horizon.Infrastructure.PrimalCore.Interfaces;

namespace TalroRio.Horizon.Application.Software;

/// <summary>
/// Installs, imports, patches and removes game clients. The clients are listed in clients.json in
/// the launcher data folder, and installs go to Clients/&lt;gameType&gt;/&lt;name&gt; beside it.
/// A client's version.dat holds its game version (the last patch applied) on the first line and
/// its data version, when there is one, on the second.
/// </summary>
public class SoftwareService : IPrimalSoftwareService
{
    private const string VersionFileName = "version.dat";
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        // The legacy "ClientType" field always reads null, so it is never written back.
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private readonly IPrimalSoftwareClient _softwareClient;
    private readonly IPrimalDownloads _downloads;
    private readonly IProgressService _progressService;
    private readonly IPlatformService _platformService;
    private readonly IFavoritesService _favoritesService;
    private readonly string _listPath;
    private readonly string _clientsRoot;
    private readonly List<PrimalClient> _clients = [];

    public event Action<string>? PatchingCompleted;

    public SoftwareService(
        IPrimalSoftwareClient softwareClient,
        IPrimalDownloads downloads,
        IProgressService progressService,
        IPlatformService platformService,
        IFavoritesService favoritesService)
    {
        _softwareClient = softwareClient;
        _downloads = downloads;
        _progressService = progressService;
        _platformService = platformService;
        _favoritesService = favoritesService;

        var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRio");
        Directory.CreateDirectory(dataPath);
        _listPath = Path.Combine(dataPath, "clients.json");
        _clientsRoot = Path.Combine(dataPath, "Clients");

        // A damaged list starts empty instead of stopping the launcher.
        try
        {
            if (File.Exists(_listPath))
                _clients = JsonSerializer.Deserialize<List<PrimalClient>>(File.ReadAllText(_listPath), JsonOptions) ?? [];
        }
        catch (JsonException) { }
    }

    public Task<bool> CheckAndInstallAsync(string gameType, string clientInstanceName) =>
        CheckAndInstallAsync(gameType, clientInstanceName, 0, CancellationToken.None);

    /// <summary>
    /// Downloads the client archive, unpacks it beside the target folder and moves it in, then
    /// patches the new client up to targetPatchId. Progress carries the instance name as its tag.
    /// </summary>
    public async Task<bool> CheckAndInstallAsync(string gameType, string clientInstanceName, int targetPatchId, CancellationToken cancellationToken)
    {
        gameType = gameType.ToLowerInvariant();
        var target = Path.Combine(_clientsRoot, gameType, clientInstanceName);
        if (Directory.Exists(target))
            throw new InvalidOperationException($"A client folder named '{clientInstanceName}' already exists.");

        var archive = await _softwareClient.DownloadPrimalConquerAsync(gameType, cancellationToken, clientInstanceName);
        var unpacked = target + ".partial";
        try
        {
            Report(clientInstanceName, "Extracting client archive", 60f, OperationStatus.Extracting, clientInstanceName);
            await ExtractAsync(archive, unpacked, cancellationToken);
            Report(clientInstanceName, "Moving client files", 95f, OperationStatus.Installing, clientInstanceName);
            Directory.Move(unpacked, target);
        }
        finally
        {
            File.Delete(archive);
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
        }

        var client = new PrimalClient { ClientKey = clientInstanceName, GameType = gameType, ClientName = clientInstanceName, ClientPath = target };
        AddClient(client);
        await PatchAsync([client], targetPatchId, gameType, null);
        Report(clientInstanceName, "Installation complete", 100f, OperationStatus.Complete, clientInstanceName);
        return true;
    }

    /// <summary>
    /// Links a folder already on disk; its name gets the "[I]" mark of imported clients, and the
    /// folder's name is its key. A missing folder or one already listed is refused.
    /// </summary>
    public Task<bool> ImportExistingClientAsync(string clientPath, string instanceName, string gameType)
    {
        if (!Directory.Exists(clientPath) || Snapshot().Any(c => SamePath(c.ClientPath, clientPath)))
            return Task.FromResult(false);

        AddClient(new PrimalClient
        {
            ClientKey = Path.GetFileName(Path.TrimEndingDirectorySeparator(clientPath)),
            GameType = gameType.ToLowerInvariant(),
            ClientName = "[I] " + instanceName,
            ClientPath = clientPath
        });
        return Task.FromResult(true);
    }

    /// <summary>
    /// Returns the newest listed patch above the client's version and no higher than
    /// targetPatchId, or 0 when there is none; NeedsUpdate is set to match.
    /// </summary>
    public async Task<int> CheckIfUpdateAvailableAsync(PrimalClient client, int targetPatchId)
    {
        client.CurrentVersion = ReadVersion(client.ClientPath);
        var latest = targetPatchId > client.CurrentVersion
            ? (await GetPatchIdsAsync(client.CurrentVersion, targetPatchId)).LastOrDefault()
            : 0;
        client.NeedsUpdate = latest > 0;
        return latest;
    }

    /// <summary>
    /// Brings every client of the game type up to latestPatchId, one client at a time, each
    /// patch downloaded once and shared by the clients that need it.
    /// </summary>
    public async Task AppendPatchAsync(int latestPatchId, string gameType, Action<PrimalClient>? onClientCompleted = null)
    {
        await PatchAsync(Snapshot().Where(c => IsType(c, gameType)).ToList(), latestPatchId, gameType, onClientCompleted);
        PatchingCompleted?.Invoke(gameType);
    }

    public Task<ObservableCollection<PrimalClient>> GetClientsByGameTypeAsync(string gameType)
    {
        var clients = Snapshot().Where(c => IsType(c, gameType)).ToList();
        clients.ForEach(c => c.CurrentVersion = ReadVersion(c.ClientPath));
        return Task.FromResult(new ObservableCollection<PrimalClient>(clients));
    }

    public async Task<bool> UninstallClientAsync(PrimalClient client)
    {
        var stored = Find(client);
        if (stored == null) return false;
        if (Directory.Exists(stored.ClientPath))
            await Task.Run(() => Directory.Delete(stored.ClientPath, true));
        return await RemoveClientAsync(stored);
    }

    /// <summary>
    /// Forgets the client but leaves its files in place.
    /// </summary>
    public async Task<bool> UnlinkClientAsync(PrimalClient client)
    {
        var stored = Find(client);
        return stored != null && await RemoveClientAsync(stored);
    }

    /// <summary>
    /// Keys are gameType/gameVersion/dataVersion, e.g. "modern/1002/0" (data version 0 when the
    /// client's version.dat has no second line).
    /// </summary>
    public Task<Dictionary<string, ObservableCollection<PrimalClient>>> GetAllClientGroupsAsync() =>
        Task.FromResult(Snapshot()
            .GroupBy(c =>
            {
                var lines = ReadVersionLines(c.ClientPath);
                c.CurrentVersion = ParseVersion(lines);
                var dataVersion = lines.Length > 1 && lines[1].Trim() is { Length: > 0 } data ? data : "0";
                return $"{c.GameType.ToLowerInvariant()}/{c.CurrentVersion}/{dataVersion}";
            })
            .ToDictionary(g => g.Key, g => new ObservableCollection<PrimalClient>(g)));

    private async Task PatchAsync(List<PrimalClient> clients, int latestPatchId, string gameType, Action<PrimalClient>? onClientCompleted)
    {
        clients.ForEach(c => c.CurrentVersion = ReadVersion(c.ClientPath));
        var outdated = clients.Where(c => c.CurrentVersion < latestPatchId).ToList();
        if (outdated.Count == 0) return;

        var patchIds = await GetPatchIdsAsync(outdated.Min(c => c.CurrentVersion), latestPatchId);
        var archives = new Dictionary<int, string>();
        try
        {
            foreach (var client in outdated)
            {
                var pending = patchIds.Where(id => id > client.CurrentVersion).ToList();
                for (var i = 0; i < pending.Count; i++)
                {
                    var id = pending[i];
                    if (!archives.TryGetValue(id, out var archive))
                    {
                        var patch = IsType(client, "classic")
                            ? await _softwareClient.DownloadClassicPatchAsync(id)
                            : await _softwareClient.DownloadPatchAsync(gameType, id);
                        archives[id] = archive = patch?.PatchPath ?? throw new InvalidOperationException($"Patch {id} could not be downloaded.");
                    }
                    Report(client.ClientName ?? gameType, $"Patching to {id}", 50f + 45f * i / pending.Count, OperationStatus.Patching);
                    await ExtractAsync(archive, client.ClientPath!, CancellationToken.None);
                    WriteVersion(client.ClientPath!, id);
                    client.CurrentVersion = id;
                }
                client.NeedsUpdate = false;
                onClientCompleted?.Invoke(client);
            }
        }
        finally
        {
            foreach (var archive in archives.Values) File.Delete(archive);
        }
    }

    /// <summary>
    /// Patch ids from the download server's patch list ("&lt;id&gt;.7z" entries) above
    /// afterVersion and up to upTo, ascending.
    /// </summary>
    private async Task<List<int>> GetPatchIdsAsync(int afterVersion, int upTo) =>
        HtmlParser.ParsePatchList(await _downloads.GetPatchListHtmlAsync())
            .Select(name => int.Parse(Path.GetFileNameWithoutExtension(name)))
            .Where(id => id > afterVersion && id <= upTo)
            .Distinct()
            .Order()
            .ToList();

    /// <summary>
    /// Unpacks with the 7-Zip executable the platform names, overwriting existing files.
    /// </summary>
    private async Task ExtractAsync(string archive, string destination, CancellationToken cancellationToken)
    {
        var sevenZip = _platformService.Get7ZipExecutablePaths().FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException(_platformService.Get7ZipErrorMessage());
        Directory.CreateDirectory(destination);

        var startInfo = new ProcessStartInfo(sevenZip)
        {
            ArgumentList = { "x", archive, "-o" + destination, "-y", "-bso0", "-bsp0" },
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        using var process = Process.Start(startInfo) ?? throw new InvalidOperationException("Failed to start 7-Zip.");
        var error = process.StandardError.ReadToEndAsync(CancellationToken.None);
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            process.Kill(true);
            throw;
        }
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"7-Zip could not unpack {Path.GetFileName(archive)} (exit code {process.ExitCode}): {await error}");
    }

    private void AddClient(PrimalClient client)
    {
        client.CurrentVersion = ReadVersion(client.ClientPath);
        lock (_clients)
        {
            _clients.Add(client);
            Save();
        }
    }

    /// <summary>
    /// Favorites that name the client's key go with it.
    /// </summary>
    private async Task<bool> RemoveClientAsync(PrimalClient client)
    {
        lock (_clients)
        {
            _clients.Remove(client);
            Save();
        }
        await _favoritesService.RemoveFavoritesByClientAsync(client.ClientKey ?? string.Empty);
        return true;
    }

    private void Save() => File.WriteAllText(_listPath, JsonSerializer.Serialize(_clients, JsonOptions));

    private List<PrimalClient> Snapshot()
    {
        lock (_clients) return _clients.ToList();
    }

    private PrimalClient? Find(PrimalClient client) =>
        Snapshot().FirstOrDefault(c => ReferenceEquals(c, client) || SamePath(c.ClientPath, client.ClientPath));

    private void Report(string clientName, string operation, float percent, OperationStatus status, string? tag = null) =>
        _progressService.ReportProgress(new ProgressInfo($"[{clientName}] {operation}", percent, Status: status, Tag: tag));

    private static bool IsType(PrimalClient client, string gameType) =>
        string.Equals(client.GameType, gameType, StringComparison.OrdinalIgnoreCase);

    private static bool SamePath(string? a, string? b) =>
        a != null && b != null && string.Equals(Path.TrimEndingDirectorySeparator(a), Path.TrimEndingDirectorySeparator(b), StringComparison.OrdinalIgnoreCase);

    private static string[] ReadVersionLines(string? clientPath) =>
        clientPath != null && File.Exists(Path.Combine(clientPath, VersionFileName))
            ? File.ReadAllLines(Path.Combine(clientPath, VersionFileName))
            : [];

    private static int ParseVersion(string[] lines) => lines.Length > 0 && int.TryParse(lines[0].Trim(), out var version) ? version : 0;

    private static int ReadVersion(string? clientPath) => ParseVersion(ReadVersionLines(clientPath));

    /// <summary>
    /// Sets the game version line and keeps the data version line.
    /// </summary>
    private static void WriteVersion(string clientPath, int version) =>
        File.WriteAllLines(Path.Combine(clientPath, VersionFileName), [version.ToString(), .. ReadVersionLines(clientPath).Skip(1)]);
}
