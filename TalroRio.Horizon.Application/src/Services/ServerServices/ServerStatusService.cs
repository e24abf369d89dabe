using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.ServerServices;

/// <summary>
/// Background service that monitors server connectivity via TCP ping
/// </summary>
public class ServerStatusService : IServerStatusService, IDisposable
{
    private readonly IStateService _stateService;
    private readonly IPrimalServerClient _serverClient;
    private readonly ILoggingService _logger;
    private System.Timers.Timer? _statusTimer;
    private bool _isRunning;

    private const int PingTimeoutMs = 5000;
    private const int MonitorIntervalMs = 60000; // 60 seconds

    /// <summary>
    /// Fired when a server's reachability status changes
    /// </summary>
    public event Action<PrimalServer>? ServerPingCompleted;

    /// <summary>
    /// Fired when a server's latest patch number changes
    /// </summary>
    public event Action<PrimalServer, int>? PatchNumberChanged;

    public ServerStatusService(
        IStateService stateService,
        IPrimalServerClient serverClient,
        ILoggingService logger)
    {
        _stateService = stateService;
        _serverClient = serverClient;
        _logger = logger;
    }

    /// <summary>
    /// Starts the monitoring loop in a background task
    /// </summary>
    public void Start()
    {
        if (_isRunning)
        {
            _logger.LogWarning("SRV-STATUS", "ServerStatusService already running");
            return;
        }

        _isRunning = true;
        _logger.LogInfo("SRV-STATUS", $"Starting server status monitoring ({MonitorIntervalMs / 1000}s interval)");

        // Run immediately on start
        _ = Task.Run(PingAllActiveServersAsync);

        // Then run every minute
        _statusTimer = new System.Timers.Timer(MonitorIntervalMs);
        // An async void handler: a new tick can start while the previous pass is still running,
        // and exceptions escaping the two awaited methods are not observed. Both methods catch
        // their own errors.
        _statusTimer.Elapsed += async (sender, args) =>
        {
            await PingAllActiveServersAsync();
            await RefreshPatchNumbersAsync();
        };
        _statusTimer.AutoReset = true;
        _statusTimer.Start();
    }

    /// <summary>
    /// Stops the monitoring loop
    /// </summary>
    public void Stop()
    {
        // Stop leaves the initial Task.Run pass to finish on its own. A Start after Stop creates a
        // new timer.
        if (!_isRunning)
        {
            return;
        }

        _logger.LogInfo("SRV-STATUS", "Stopping server status monitoring");
        _isRunning = false;

        if (_statusTimer != null)
        {
            _statusTimer.Stop();
            _statusTimer.Dispose();
            _statusTimer = null;
        }
    }

    /// <summary>
    /// Pings all active servers in the state service collection
    /// </summary>
    private async Task PingAllActiveServersAsync()
    {
        try
        {
            var activeServers = _stateService.Servers.Where(s => s.IsActive).ToList();

            if (activeServers.Count == 0)
            {
                return;
            }

            // Ping all servers in parallel
            var pingTasks = activeServers.Select(PingServerAsync);
            await Task.WhenAll(pingTasks);
        }
        catch (Exception ex)
        {
            _logger.LogError("SRV-STATUS", "Error in PingAllActiveServersAsync", ex);
        }
    }

    /// <summary>
    /// Fetches the latest server list from the API and checks for newer patch numbers
    /// </summary>
    private async Task RefreshPatchNumbersAsync()
    {
        try
        {
            var freshServers = await _serverClient.GetServersAsync();

            foreach (var freshServer in freshServers)
            {
                var existingServer = _stateService.Servers.FirstOrDefault(s => s.ServerConfig == freshServer.ServerConfig);

                // Patch numbers only move up. Servers in the fresh list that are missing from
                // state are ignored here rather than added.
                if (existingServer is not null && freshServer.PatchNumber > existingServer.PatchNumber)
                {
                    var oldPatch = existingServer.PatchNumber;
                    existingServer.PatchNumber = freshServer.PatchNumber;
                    _logger.LogInfo("SRV-STATUS", $"Patch number updated for '{existingServer.ServerName}': {oldPatch} -> {freshServer.PatchNumber}");
                    PatchNumberChanged?.Invoke(existingServer, freshServer.PatchNumber);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("SRV-STATUS", "Failed to refresh patch numbers: " + ex.Message);
        }
    }

    /// <summary>
    /// Pings a server and updates its status
    /// </summary>
    public async Task<bool?> PingServerAsync(PrimalServer server)
    {
        try
        {
            var previousStatus = server.Status;

            // Check if server has proxies
            if (server.HasProxies && server.Proxies != null)
            {
                // Ping all proxies in parallel
                var proxyTasks = server.Proxies.Select(proxy => PingHostAsync(proxy.Address, server.Port));
                var results = await Task.WhenAll(proxyTasks);

                var onlineCount = results.Count(r => r);
                var totalCount = results.Length;

                // Determine status based on proxy results
                if (onlineCount == totalCount)
                {
                    server.Status = true; // All online - green
                }
                else if (onlineCount == 0)
                {
                    server.Status = false; // All offline - red
                }
                else
                {
                    server.Status = null; // Mixed state - neutral (yellow)
                }

                if (server.Status != previousStatus)
                {
                    var statusMessage = server.Status == true 
                        ? $"Server {server.ServerName}: All {totalCount} proxies online"
                        : server.Status == false
                            ? $"Server {server.ServerName}: All {totalCount} proxies offline"
                            : $"Server {server.ServerName}: {onlineCount}/{totalCount} proxies online";
                    _logger.LogInfo("SRV-STATUS", statusMessage);
                }
            }
            else
            {
                // Standard ping for servers without proxies
                var isOnline = await PingHostAsync(server.ServerUrl, server.Port);
                server.Status = isOnline;

                // Only log status change for single-host servers
                if (server.Status != previousStatus)
                {
                    _logger.LogInfo("SRV-STATUS", $"Server {server.ServerName}: {(isOnline ? "Online" : "Offline")}");
                }
            }

            server.LastStatusCheck = DateTime.UtcNow;

            // Notify listeners
            ServerPingCompleted?.Invoke(server);

            return server.Status;
        }
        catch (Exception ex)
        {
            _logger.LogError("SRV-STATUS", $"Error pinging server {server.ServerName}", ex);
            server.Status = false;
            server.LastStatusCheck = DateTime.UtcNow;
            ServerPingCompleted?.Invoke(server);
            return false;
        }
    }

    /// <summary>
    /// Performs a TCP connection ping
    /// </summary>
    /// <param name="host">Hostname or IP address</param>
    /// <param name="port">Port number</param>
    /// <returns>True if the host is reachable on the specified port</returns>
    private async Task<bool> PingHostAsync(string host, int port)
    {
        if (string.IsNullOrEmpty(host))
        {
            return false;
        }

        try
        {
            using var client = new TcpClient();
            // The token cancels a connect that takes longer than five seconds. The resulting
            // cancellation exception lands in the catch below and counts as offline.
            using var cts = new CancellationTokenSource(PingTimeoutMs);

            await client.ConnectAsync(host, port, cts.Token);
            return true;
        }
        catch
        {
            // Connection failed or timed out
            return false;
        }
    }

    /// <summary>
    /// Disposes the service and stops monitoring
    /// </summary>
    public void Dispose()
    {
        Stop();
    }
}
