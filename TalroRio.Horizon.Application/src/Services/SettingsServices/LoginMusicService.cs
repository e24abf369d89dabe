/*
 * Reads and writes the login screen music volume, an integer kept in an ini file under the client
 * folder given by the caller or by the selected client. GetVolume parses the file on each call and
 * returns -1 when the file, section or value is missing or unusable. SetVolume edits a parsable
 * existing file or starts a new document, then writes it back. Both directions clamp the volume to
 * 0 through 100.
 */
namespace TalroRio.Horizon.Application.Services.SettingsServices;

using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Infrastructure.Services;

/// <summary>
/// Reads and writes the login screen background music volume from the client's
/// ini\flashlogin.ini file. Volume is stored as an integer percentage (0-100)
/// under the [bgMusic] section.
/// </summary>
public class LoginMusicService : ILoginMusicService
{
    private const string IniSubfolder = "ini";
    private const string FlashLoginFileName = "flashlogin.ini";
    private const string BgMusicSection = "bgMusic";
    private const string VolumeKey = "volume";

    private readonly IStateService _stateService;
    private readonly ILoggingService _logger;

    /// <summary>
    /// Creates a new LoginMusicService.
    /// </summary>
    /// <param name="stateService">Used to resolve the selected client path when none is passed.</param>
    /// <param name="logger">Logger for diagnostics.</param>
    public LoginMusicService(IStateService stateService, ILoggingService logger)
    {
        _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public int GetVolume(string? clientPath = null)
    {
        try
        {
            var iniPath = GetFlashLoginPath(clientPath);
            // A missing file gives -1, which lies outside the 0 to 100 range, so callers can tell
            // it apart from a real volume.
            if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
            {
                _logger.LogDebug("LOGIN-MUSIC", "flashLogin.ini not found at: " + (iniPath ?? "null"));
                return -1;
            }

            var parser = new IniParserService(';');
            if (!parser.TryParseFile(iniPath, out var document) || document == null)
            {
                _logger.LogWarning("LOGIN-MUSIC", "Failed to parse flashLogin.ini");
                return -1;
            }

            var section = document.GetSection(BgMusicSection);
            if (section == null)
            {
                _logger.LogDebug("LOGIN-MUSIC", "Section [bgMusic] not found in flashLogin.ini");
                return -1;
            }

            var valueStr = section.GetValue(VolumeKey);
            if (int.TryParse(valueStr, out var volume))
            {
                _logger.LogDebug("LOGIN-MUSIC", $"Current volume: {volume}");
                // Out-of-range stored values are clamped, not rejected: 150 reads as 100 and -20
                // reads as 0.
                return Math.Clamp(volume, 0, 100);
            }

            _logger.LogWarning("LOGIN-MUSIC", "Invalid volume value: " + valueStr);
            return -1;
        }
        catch (Exception ex)
        {
            _logger.LogError("LOGIN-MUSIC", "Failed to read volume", ex);
            return -1;
        }
    }

    /// <inheritdoc/>
    public bool SetVolume(int volume, string? clientPath = null)
    {
        try
        {
            // Clamping comes before anything else, so a request of 250 writes 100 and a request of
            // -5 writes 0.
            volume = Math.Clamp(volume, 0, 100);

            var iniPath = GetFlashLoginPath(clientPath);
            // A missing file is not an error for writing; only an unresolved client path stops it.
            if (string.IsNullOrEmpty(iniPath))
            {
                _logger.LogWarning("LOGIN-MUSIC", "No client path available");
                return false;
            }

            // Ensure ini directory exists
            var dir = Path.GetDirectoryName(iniPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var parser = new IniParserService(';');
            IIniDocument data;
            // If the existing file does not parse, the volume goes into a fresh empty document,
            // and none of the file's other contents are carried into what is written.
            if (File.Exists(iniPath) && parser.TryParseFile(iniPath, out var parsed) && parsed != null)
            {
                data = parsed;
            }
            else
            {
                data = parser.CreateDocument();
            }

            var section = data.GetOrCreateSection(BgMusicSection);
            section.SetValue(VolumeKey, volume.ToString());
            parser.WriteToFile(data, iniPath, true);

            // Logged after the write, so this message appears only once WriteToFile has returned
            // without throwing.
            _logger.LogInfo("LOGIN-MUSIC", $"Set volume to {volume}");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError("LOGIN-MUSIC", "Failed to set volume", ex);
            return false;
        }
    }

    /// <summary>
    /// Resolves the full path to ini\flashlogin.ini for the given client.
    /// </summary>
    private string? GetFlashLoginPath(string? clientPath)
    {
        // An empty-string client path does not fall back to the selected client; only null does,
        // and the empty string then yields null.
        var basePath = clientPath ?? _stateService.SelectedClient?.ClientPath;
        if (string.IsNullOrEmpty(basePath))
            return null;

        return Path.Combine(basePath, IniSubfolder, FlashLoginFileName);
    }
}
