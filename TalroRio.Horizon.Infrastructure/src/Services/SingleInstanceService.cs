using System.Net.Sockets;
using System.Text.Json;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// One launcher per user: the first start holds an exclusive lock on instance.lock and listens on
/// the local socket instance.sock (both in ApplicationData/TalroRio). A later start connects to that
/// socket and sends its arguments as a JSON array, which the first raises as ArgumentsReceived.
/// The lock also settles two starts racing each other: only one can open the file.
/// </summary>
public sealed class SingleInstanceService : ISingleInstanceService, IDisposable
{
    private readonly string _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRio");
    private FileStream? _lock;
    private Socket? _listener;

    public event Action<string[]>? ArgumentsReceived;

    private string SocketPath => Path.Combine(_folder, "instance.sock");

    /// <summary>
    /// True when a running launcher answers on the socket; a socket file left by a crash does not.
    /// </summary>
    public bool CheckIfInstanceRunning()
    {
        try
        {
            using var socket = Connect();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public bool TryAcquireInstance()
    {
        try
        {
            Directory.CreateDirectory(_folder);
            _lock = new FileStream(Path.Combine(_folder, "instance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return false;
        }

        File.Delete(SocketPath);
        _listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        _listener.Bind(new UnixDomainSocketEndPoint(SocketPath));
        _listener.Listen();
        _ = Task.Run(ListenAsync);
        return true;
    }

    public void SendArgsToRunningInstance(string[] args)
    {
        using var socket = Connect();
        socket.Send(JsonSerializer.SerializeToUtf8Bytes(args));
        socket.Shutdown(SocketShutdown.Send);
    }

    private async Task ListenAsync()
    {
        while (_listener is { } listener)
        {
            try
            {
                using var client = await listener.AcceptAsync();
                await using var stream = new NetworkStream(client);
                var args = await JsonSerializer.DeserializeAsync<string[]>(stream);
                if (args != null)
                    ArgumentsReceived?.Invoke(args);
            }
            catch
            {
                // A broken message is dropped; once Dispose has closed the listener the loop ends.
            }
        }
    }

    private Socket Connect()
    {
        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try
        {
            socket.Connect(new UnixDomainSocketEndPoint(SocketPath));
            return socket;
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        if (_listener is { } listener)
        {
            _listener = null;
            listener.Dispose();
            File.Delete(SocketPath);
        }
        _lock?.Dispose();
        _lock = null;
    }
}
