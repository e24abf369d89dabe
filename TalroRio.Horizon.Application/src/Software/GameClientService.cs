/*
 * Launches game client processes, registers them with the session service, and copies session
 * events into shared state. The checked launch first runs ValidatePreLaunchAsync against the
 * selected server's patch number. It then checks the selected server, proxy and client path,
 * builds an argument string, rewrites the client's connect configuration when its server list
 * differs, logs file diagnostics and starts the executable. SelectedServer and SelectedProxy in
 * the state service must be set beforehand, because both the arguments and the written
 * configuration come from them. The beta launch skips validation and configuration and starts the
 * executable from an Env_DX9 folder.
 */
using System.Diagnostics;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;

namespace TalroRio.Horizon.Application.Software;

public class GameClientService : IPrimalClientService
{
    private readonly IConnectConfigurationService _connectConfigurationService;
    private readonly IStateService _stateService;
    private readonly IPrimalSoftwareService _softwareService;
    private readonly IGameSessionService _sessionService;
    private readonly ILoggingService _logger;

    private const string domain = "melvenex.example";

    public GameClientService(
        IConnectConfigurationService connectConfigurationService,
        IStateService stateService,
        IPrimalSoftwareService softwareService,
        IGameSessionService sessionService,
        ILoggingService logger)
    {
        _connectConfigurationService = connectConfigurationService;
        _stateService = stateService;
        _softwareService = softwareService;
        _sessionService = sessionService;
        _logger = logger;

        // Subscribe to session events for state updates
        _sessionService.SessionChanged += OnSessionChanged;
        _sessionService.SessionEnded += OnSessionEnded;
    }

    private void OnSessionChanged(GameSession session)
    {
        // Reads the flag from the session service rather than from the event argument, so the
        // state follows the service's overall running state.
        _stateService.IsGameRunning = _sessionService.IsGameRunning;
        _logger.LogInfo("GameClient", $"Game running state changed: {_stateService.IsGameRunning}");
    }

    private void OnSessionEnded(GameSessionResult result)
    {
        _logger.LogInfo("GameClient", $"Game session ended for {result.ClientName}. Playtime: {FormatDuration(result.Duration)}");
    }

    /// <summary>
    /// Uses TotalHours so durations past a day stay in hours: a duration of 1 day, 2 hours and 5
    /// minutes renders as "26h 5m 0s". 90 seconds gives "1m 30s", and anything under a minute gives
    /// only seconds, such as "45s"; fractions of a second are dropped.
    /// </summary>
    private static string FormatDuration(TimeSpan duration)
    {
        if (duration.TotalHours >= 1)
            return $"{(int)duration.TotalHours}h {duration.Minutes}m {duration.Seconds}s";
        if (duration.TotalMinutes >= 1)
            return $"{duration.Minutes}m {duration.Seconds}s";
        return $"{duration.Seconds}s";
    }

    /// <summary>
    /// Throws on a missing server, proxy or client path instead of returning a LaunchResult. It
    /// does no update check and does not register the started process with the session service,
    /// unlike LaunchGameClientWithCheckAsync.
    /// </summary>
    public async Task LaunchGameClientAsync(PrimalClient client, LaunchOptions launchOptions, LoginInfo loginInfo)
    {
        if (_stateService.SelectedServer == null)
            throw new InvalidOperationException("No server selected.");
        // A proxy is required only when the server declares proxies; otherwise proxy id 0 is sent.
        if (_stateService.SelectedServer.HasProxies && _stateService.SelectedProxy == null)
            throw new InvalidOperationException("No proxy selected.");
        if (client.ClientPath == null)
            throw new InvalidOperationException("Client path is not set.");

        // Example: QuickLogin with proxy Id 3 and CharacterName "Hero" yields "qln <user> <key> 3
        // 0 Hero"; with no proxy selected the id is 0.
        var proxyId = _stateService.SelectedProxy?.Id ?? 0;
        string launchArgs = launchOptions switch
        {
            LaunchOptions.QuickStart => $"qs {loginInfo.Username} {loginInfo.Key} {proxyId}",
            LaunchOptions.QuickLogin => $"qln {loginInfo.Username} {loginInfo.Key} {proxyId} 0 {loginInfo.CharacterName}",
            _ => throw new ArgumentOutOfRangeException(nameof(launchOptions), launchOptions, null)
        };
        await LaunchClientInternalAsync(client, launchArgs);
    }

    /// <summary>
    /// Validates if the client is ready to launch (checks for updates, etc.)
    /// </summary>
    public async Task<LaunchResult> ValidatePreLaunchAsync(PrimalClient client)
    {
        try
        {
            _logger.LogInfo("GameClient", $"Validating pre-launch for {client.ClientName} (current version: {client.CurrentVersion})");

            // Without a selected server, 0 is passed as the server patch number.
            int serverPatchNumber = _stateService.SelectedServer?.PatchNumber ?? 0;
            int latestPatch = await _softwareService.CheckIfUpdateAvailableAsync(client, serverPatchNumber);

            // A result of 0 or below means no update is reported; otherwise only a patch strictly
            // newer than CurrentVersion requires one. Example: current 5 and latest 7 gives
            // UpdateRequired, while latest 5 gives Success.
            if (latestPatch > 0 && latestPatch > client.CurrentVersion)
            {
                _logger.LogInfo("GameClient", $"Update available: patch {latestPatch} (current: {client.CurrentVersion})");
                return new LaunchResult(
                    LaunchStatus.UpdateRequired,
                    $"Update available for {client.ClientName}",
                    latestPatch,
                    client.CurrentVersion
                );
            }

            _logger.LogInfo("GameClient", "Client is up to date");
            return new LaunchResult(LaunchStatus.Success, null, null, client.CurrentVersion);
        }
        catch (Exception ex)
        {
            // Any exception becomes an Error result carrying only its message, so callers never
            // receive the exception itself.
            _logger.LogError("GameClient", $"Error validating pre-launch: {ex.Message}", ex);
            return new LaunchResult(LaunchStatus.Error, ex.Message);
        }
    }

    /// <summary>
    /// Launches the game client with version check - this is the main method that should be called from ViewModels
    /// </summary>
    public async Task<LaunchResult> LaunchGameClientWithCheckAsync(PrimalClient client, LaunchOptions launchOptions, LoginInfo loginInfo, bool skipUpdateCheck = false)
    {
        // The outer catch also turns throws from the argument switch or from the launch into an
        // Error result, so every failure is reported through LaunchResult.
        try
        {
            // Check for updates first (unless we want to skip it)
            if (!skipUpdateCheck)
            {
                // Validation never throws, so Error and UpdateRequired stop the launch here.
                var preLaunchResult = await ValidatePreLaunchAsync(client);

                // If update is available or there was an error, return the result
                if (preLaunchResult.Status == LaunchStatus.UpdateRequired ||
                    preLaunchResult.Status == LaunchStatus.Error)
                {
                    return preLaunchResult;
                }
            }

            // Proceed with actual game launch
            if (_stateService.SelectedServer == null)
                return new LaunchResult(LaunchStatus.Error, "No server selected.");
            // These mirror the guards in LaunchGameClientAsync, including the no-server check just
            // above, but return Error results instead of throwing.
            if (_stateService.SelectedServer.HasProxies && _stateService.SelectedProxy == null)
                return new LaunchResult(LaunchStatus.Error, "No proxy selected.");
            if (client.ClientPath == null)
                return new LaunchResult(LaunchStatus.Error, "Client path is not set.");

            var proxyId = _stateService.SelectedProxy?.Id ?? 0;
            string launchArgs = launchOptions switch
            {
                LaunchOptions.QuickStart => $"qs {loginInfo.Username} {loginInfo.Key} {proxyId}",
                LaunchOptions.QuickLogin => $"qln {loginInfo.Username} {loginInfo.Key} {proxyId} 0 {loginInfo.CharacterName}",
                _ => throw new ArgumentOutOfRangeException(nameof(launchOptions), launchOptions, null)
            };

            // The configuration update and the directory and executable checks inside this call
            // can throw; those throws land in the catch below.
            var process = await LaunchClientInternalAsync(client, launchArgs);

            // Process.Start can return null when no new process is started; only a real process is
            // registered with the session service, keyed by its Id.
            if (process != null)
            {
                _sessionService.StartSession(client, process.Id);
                _logger.LogInfo("GameClient", $"Session started for {client.ClientName} (PID: {process.Id})");
                return new LaunchResult(LaunchStatus.Success, "Game launched successfully");
            }

            return new LaunchResult(LaunchStatus.Error, "Failed to start game process");
        }
        catch (Exception ex)
        {
            _logger.LogError("GameClient", $"Error launching game: {ex.Message}", ex);
            return new LaunchResult(LaunchStatus.Error, ex.Message);
        }
    }

    /// <summary>
    /// Returns the count reported by the session service for the given game type, unchanged.
    /// </summary>
    public async Task<int> StopSessionsByGameTypeAsync(string gameType)
    {
        _logger.LogInfo("GameClient", $"Stopping all sessions for gameType: {gameType}");
        return await _sessionService.StopSessionsByGameTypeAsync(gameType);
    }

    /// <summary>
    /// Runs synchronously and wraps each outcome in an already completed task. It performs no
    /// update check, does not touch the connect configuration, the selected server or the proxy,
    /// and passes a fixed argument string.
    /// </summary>
    public Task<LaunchResult> LaunchBetaClientAsync(PrimalClient client)
    {
        try
        {
            if (string.IsNullOrEmpty(client.ClientPath))
                return Task.FromResult(new LaunchResult(LaunchStatus.Error, "Client path is not set."));

            // A path that already ends in Env_DX9, in any casing, is used as is; otherwise the
            // folder is appended, so C:\Game becomes C:\Game\Env_DX9.
            var env_dx9Path = client.ClientPath.EndsWith("Env_DX9", StringComparison.OrdinalIgnoreCase)
                ? client.ClientPath
                : Path.Combine(client.ClientPath, "Env_DX9");

            var conquerExePath = Path.Combine(env_dx9Path, "Conquer.exe");
            if (!File.Exists(conquerExePath))
                return Task.FromResult(new LaunchResult(LaunchStatus.Error, $"Conquer.exe not found at: {conquerExePath}"));

            _logger.LogInfo("GameClient", $"Launching beta client: {client.ClientName} from {env_dx9Path}");

            // The working directory is the Env_DX9 folder, so relative paths in the started
            // process resolve from there.
            var startInfo = new ProcessStartInfo
            {
                FileName = conquerExePath,
                WorkingDirectory = env_dx9Path,
                Arguments = "blacknull",
                UseShellExecute = false,
                CreateNoWindow = false
            };

            var process = Process.Start(startInfo);

            if (process != null)
            {
                _sessionService.StartSession(client, process.Id);
                _logger.LogInfo("GameClient", $"Beta session started for {client.ClientName} (PID: {process.Id})");
                return Task.FromResult(new LaunchResult(LaunchStatus.Success, "Beta client launched successfully"));
            }

            return Task.FromResult(new LaunchResult(LaunchStatus.Error, "Failed to start beta client process"));
        }
        catch (Exception ex)
        {
            // Exceptions, including those from Process.Start, become Error results rather than
            // faulted tasks, because the task comes from Task.FromResult.
            _logger.LogError("GameClient", $"Error launching beta client: {ex.Message}", ex);
            return Task.FromResult(new LaunchResult(LaunchStatus.Error, ex.Message));
        }
    }

    /// <summary>
    /// Shared launch step for both non-beta launch methods: it rewrites the connect configuration,
    /// checks the directory and executable, logs file diagnostics, then starts the process. It
    /// throws on every failed check and returns whatever Process.Start returns, which can be null.
    /// </summary>
    private async Task<Process?> LaunchClientInternalAsync(PrimalClient client, string args)
    {
        // Update configuration file before launch
        await UpdateClientServerDataAsync(client);

        // The configuration step runs before this check and throws its own "Missing parameters."
        // when ClientPath is null.
        if (string.IsNullOrEmpty(client.ClientPath) || !Directory.Exists(client.ClientPath))
            throw new InvalidOperationException($"Client directory not found: {client.ClientPath}");

        var conquerExePath = Path.Combine(client.ClientPath, "Conquer.exe");
        if (!File.Exists(conquerExePath))
            throw new InvalidOperationException($"Conquer.exe not found at: {conquerExePath}");

        // Additional validation: Check if important files exist
        await VerifyClientFilesAsync(client.ClientPath);

        // With UseShellExecute false the executable is started directly from FileName, with
        // Arguments as its command line.
        var startInfo = new ProcessStartInfo
        {
            FileName = conquerExePath,
            WorkingDirectory = client.ClientPath,
            UseShellExecute = false,
            Arguments = args,
            CreateNoWindow = false
        };

        // Start failures are written to the console and the logger, then rethrown unchanged to the
        // caller.
        try
        {
            var process = Process.Start(startInfo);
            Console.WriteLine("Client launched successfully");
            _logger.LogInfo("GameClient", $"Client launched: {client.ClientName} (PID: {process?.Id})");
            return process;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to launch client: {ex.Message}");
            _logger.LogError("GameClient", $"Failed to launch client: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Verifies that important client files exist and are accessible
    /// </summary>
    private async Task VerifyClientFilesAsync(string clientPath)
    {
        // Purely diagnostic: it writes only to the console, runs on a thread-pool thread and
        // swallows every exception, so a missing file never stops the launch.
        await Task.Run(() =>
        {
            try
            {
                Console.WriteLine($"Verifying client files in: {clientPath}");

                // List files in client directory for debugging
                var files = Directory.GetFiles(clientPath, "*", SearchOption.TopDirectoryOnly);
                Console.WriteLine($"Found {files.Length} files in client directory");

                // Check for critical files
                var criticalFiles = new[] { "Conquer.exe", "connect.json", "warden.dll" };

                // Each of the three names is looked up in the top-level folder only; a missing one
                // is reported with a cross mark and the loop continues.
                foreach (var criticalFile in criticalFiles)
                {
                    var filePath = Path.Combine(clientPath, criticalFile);
                    if (File.Exists(filePath))
                    {
                        var fileInfo = new FileInfo(filePath);
                        Console.WriteLine($"  ✓ {criticalFile}: {fileInfo.Length} bytes, Last Modified: {fileInfo.LastWriteTime}");

                        // Special check for Conquer.exe
                        if (criticalFile == "Conquer.exe" && !OperatingSystem.IsWindows())
                        {
                            // Runs only on non-Windows systems, where the user execute bit is read
                            // from the Unix file mode; a failure to read the mode is reported and
                            // ignored.
                            try
                            {
                                var permissions = File.GetUnixFileMode(filePath);
                                bool isExecutable = (permissions & UnixFileMode.UserExecute) != 0;
                                Console.WriteLine($"    Executable permission: {isExecutable}");
                                if (!isExecutable)
                                {
                                    Console.WriteLine($"    Warning: Conquer.exe may not be executable!");
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"    Could not check executable permissions: {ex.Message}");
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine($"  ✗ {criticalFile}: Not found");
                    }
                }

                // Check directory permissions
                var dirInfo = new DirectoryInfo(clientPath);
                Console.WriteLine($"Directory permissions - CanRead: {dirInfo.Exists}, LastAccess: {dirInfo.LastAccessTime}");

            }
            catch (Exception ex)
            {
                Console.WriteLine($"Warning: Could not verify client files: {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Builds the server list the client should connect to from the selected server. It writes that
    /// list only when it differs from what was read from disk, so an unchanged configuration is not
    /// rewritten on every launch.
    /// </summary>
    private async Task UpdateClientServerDataAsync(PrimalClient client)
    {
        var server = _stateService.SelectedServer;

        // Throws when ClientPath is null, when no server is selected (server?.Port is then null),
        // or when the port is null or 0.
        if (client.ClientPath == null || server?.Port == null || server?.Port == 0)
            throw new InvalidOperationException("Missing parameters.");

        var config = await _connectConfigurationService.ReadConnectConfigurationAsync(_connectConfigurationService.GetConnectJsonPath(client.ClientPath));

        // ServerCount is the number of proxies when the server has them and 1 otherwise, matching
        // the entries added below.
        var newConfig = new ConnectConfiguration
        {
            ServerCount = server.HasProxies ? server.Proxies!.Length : 1
        };

        // Uppercases the first character of ServerConfig, keeps the rest and appends a fixed
        // suffix; for example "alpha" becomes "Alpha" followed by that suffix. ServerConfig must
        // contain at least one character.
        string serverName = string.Concat(server.ServerConfig[0].ToString().ToUpper(), server.ServerConfig.AsSpan(1)) + " - MelveNex";

        // Each proxy becomes entry ServerN with Icon N and the proxy's Address (empty if null),
        // and all entries share the server's port. Three proxies give Server0, Server1 and
        // Server2.
        if (server.HasProxies && server.Proxies != null)
        {
            int index = 0;
            foreach (var proxy in server.Proxies)
            {
                newConfig.Servers.Add($"Server{index}", new ServerInfo
                {
                    Name = serverName,
                    Icon = index,
                    Dns = proxy.Address ?? string.Empty,
                    Port = server.Port
                });
                index++;
            }
        }
        else
        {
            // Without proxies, a single Server0 entry points at ServerUrl.
            newConfig.Servers.Add("Server0", new ServerInfo
            {
                Name = serverName,
                Icon = 0,
                Dns = server.ServerUrl,
                Port = server.Port
            });
        }

        // Writes when no configuration was read, when the count differs or when any entry differs;
        // otherwise the file is left untouched.
        if (config != null)
        {
            if (config.ServerCount != newConfig.ServerCount || !AreServersEqual(config.Servers, newConfig.Servers))
            {
                await _connectConfigurationService.UpdateClientServerConfigurationAsync(client.ClientPath, newConfig);
            }
        }
        else
        {
            await _connectConfigurationService.UpdateClientServerConfigurationAsync(client.ClientPath, newConfig);
        }
    }

    /// <summary>
    /// Counts are compared first, so the one-way key loop also catches keys that exist only in
    /// servers2; any missing key or mismatched value makes the dictionaries unequal.
    /// </summary>
    private bool AreServersEqual(Dictionary<string, object> servers1, Dictionary<string, object> servers2)
    {
        if (servers1.Count != servers2.Count)
            return false;

        foreach (var kvp in servers1)
        {
            if (!servers2.TryGetValue(kvp.Key, out var value2) || !AreServerInfosEqual(kvp.Value, value2))
                return false;
        }
        return true;
    }

    private bool AreServerInfosEqual(object serverInfo1, object serverInfo2)
    {
        // Any value that is not a ServerInfo counts as unequal, which forces a rewrite.
        if (serverInfo1 is not ServerInfo info1 || serverInfo2 is not ServerInfo info2)
            return false;

        // Icon is not compared, so an icon change on its own does not trigger a rewrite.
        return info1.Name == info2.Name &&
               info1.Dns == info2.Dns &&
               info1.Port == info2.Port;
    }
}
