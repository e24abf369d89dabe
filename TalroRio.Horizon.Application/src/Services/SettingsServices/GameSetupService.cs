/*
 * Reads and writes the game's screen width, height, frame cap and fullscreen flag as integers in
 * an ini file under a client folder. That folder comes from the caller's path or, when none is
 * given, from the currently selected client. Every getter funnels into GetIntFromAnySection, which
 * parses the file fresh on each call and returns -1 for a missing or unparsable file, an absent
 * key, a non-integer value or an exception. Every setter funnels into WriteIntsToSections, which
 * parses the file or starts a new document, sets all requested keys, then writes the whole
 * document back once. No parsed state is kept between calls.
 */
using TalroRio.Horizon.Domain.Interfaces.Ini;
using TalroRio.Horizon.Infrastructure.Services;

namespace TalroRio.Horizon.Application.Services.SettingsServices;

/// <summary>
/// Reads and writes game resolution / fullscreen from the client's ini\GameSetUp.ini.
/// Sections used:
///   [ScreenMode]   — ScrWidth, ScrHeight
///   [Resolution]   — FullScreen, Width, Height, Fps
/// </summary>
public class GameSetupService : IGameSetupService
{
    private const string IniSubfolder = "ini";
    private const string GameSetUpFileName = "GameSetUp.ini";
    private const string ResolutionSection = "Resolution";
    private const string WidthKey = "Width";
    private const string HeightKey = "Height";
    private const string FpsKey = "Fps";
    private const string FullScreenKey = "FullScreen";
    /// <summary>
    /// The ScreenMode keys hold a second copy of width and height; readers fall back to them and
    /// setters keep them matched with the Resolution keys.
    /// </summary>
    private const string ScreenModeSection = "ScreenMode";
    private const string ScrWidthKey = "ScrWidth";
    private const string ScrHeightKey = "ScrHeight";

    private readonly IStateService _stateService;
    private readonly ILoggingService _logger;

    /// <summary>
    /// Creates a new GameSetupService.
    /// </summary>
    /// <param name="stateService">Used to resolve the selected client path when none is passed.</param>
    /// <param name="logger">Logger for diagnostics.</param>
    public GameSetupService(IStateService stateService, ILoggingService logger)
    {
        _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public int GetWidth(string? clientPath = null)
    {
        // Resolution/Width is tried before ScreenMode/ScrWidth. With Width=abc and ScrWidth=1280
        // the result is 1280, and with neither readable it is -1.
        return GetIntFromAnySection(
            clientPath,
            (ResolutionSection, WidthKey),
            (ScreenModeSection, ScrWidthKey));
    }

    /// <inheritdoc/>
    public int GetHeight(string? clientPath = null)
    {
        return GetIntFromAnySection(
            clientPath,
            (ResolutionSection, HeightKey),
            (ScreenModeSection, ScrHeightKey));
    }

    /// <inheritdoc/>
    public int GetFpsCap(string? clientPath = null)
    {
        // Fps has no fallback location, so -1 here means the key is absent or is not an integer.
        return GetIntValue(ResolutionSection, FpsKey, clientPath);
    }

    /// <inheritdoc/>
    public bool SetWidth(int width, string? clientPath = null)
    {
        // Write both locations
        return SetIntInBothSections(clientPath,
            (ResolutionSection, WidthKey),
            (ScreenModeSection, ScrWidthKey),
            width);
    }

    /// <inheritdoc/>
    public bool SetHeight(int height, string? clientPath = null)
    {
        return SetIntInBothSections(clientPath,
            (ResolutionSection, HeightKey),
            (ScreenModeSection, ScrHeightKey),
            height);
    }

    /// <inheritdoc/>
    public bool SetFpsCap(int fps, string? clientPath = null)
    {
        return SetIntValue(ResolutionSection, FpsKey, fps, clientPath);
    }

    /// <inheritdoc/>
    public bool GetFullscreen(string? clientPath = null)
    {
        // Only a stored 1 counts as fullscreen; 0, 2, a missing key or the -1 failure result all
        // give false.
        return GetIntValue(ResolutionSection, FullScreenKey, clientPath) == 1;
    }

    /// <inheritdoc/>
    public bool SetFullscreen(bool fullscreen, string? clientPath = null)
    {
        // Stored as 1 or 0 so that GetFullscreen, which tests for exactly 1, reads the same flag
        // back.
        return SetIntValue(ResolutionSection, FullScreenKey, fullscreen ? 1 : 0, clientPath);
    }

    /// <summary>
    /// Checks multiple section/key locations and returns the first valid int found.
    /// </summary>
    private int GetIntFromAnySection(string? clientPath, params (string Section, string Key)[] locations)
    {
        try
        {
            var iniPath = GetGameSetUpPath(clientPath);
            // A missing file is only logged at debug level, and the caller gets -1 just as for any
            // other failure.
            if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
            {
                _logger.LogDebug("GAME-SETUP", "GameSetUp.ini not found at: " + (iniPath ?? "null"));
                return -1;
            }

            var parser = new IniParserService(';');
            if (!parser.TryParseFile(iniPath, out var document) || document == null)
            {
                _logger.LogWarning("GAME-SETUP", "Failed to parse GameSetUp.ini");
                return -1;
            }

            // Locations are checked in the order given and the first value that parses as an int
            // wins. A missing section or an unparsable value moves on to the next location.
            foreach (var (section, key) in locations)
            {
                var sec = document.GetSection(section);
                if (sec == null) continue;

                var raw = sec.GetValue(key);
                if (int.TryParse(raw, out var val))
                {
                    _logger.LogDebug("GAME-SETUP", $"Current [{section}]/{key}: {val}");
                    return val;
                }
            }

            _logger.LogDebug("GAME-SETUP", "None of [" + string.Join(", ", locations.Select(l => $"{l.Section}/{l.Key}")) + "] contain a valid int");
            return -1;
        }
        catch (Exception ex)
        {
            _logger.LogError("GAME-SETUP", "Failed to read int from GameSetUp.ini", ex);
            // Exceptions from path handling, file access or parsing stop here, so callers see -1
            // rather than an exception.
            return -1;
        }
    }

    /// <summary>
    /// Reads an int from a specific section/key pair.
    /// </summary>
    private int GetIntValue(string section, string key, string? clientPath)
    {
        return GetIntFromAnySection(clientPath, (section, key));
    }

    /// <summary>
    /// Writes an int to a specific section/key pair.
    /// </summary>
    private bool SetIntValue(string section, string key, int value, string? clientPath)
    {
        return WriteIntsToSections(clientPath, (section, key, value));
    }

    /// <summary>
    /// Writes the same int value to two different section/key pairs.
    /// </summary>
    private bool SetIntInBothSections(string? clientPath,
        (string Section, string Key) location1,
        (string Section, string Key) location2,
        int value)
    {
        // Both writes carry the same value and share one WriteIntsToSections call, so the file is
        // read and written only once.
        return WriteIntsToSections(clientPath, (location1.Section, location1.Key, value), (location2.Section, location2.Key, value));
    }

    /// <summary>
    /// Writes int values to multiple section/key pairs, ensuring the target section and key exist.
    /// </summary>
    private bool WriteIntsToSections(string? clientPath, params (string Section, string Key, int Value)[] writes)
    {
        try
        {
            var iniPath = GetGameSetUpPath(clientPath);
            // Unlike the reader, a nonexistent file is not an error here; only an unresolved
            // client path stops the write.
            if (string.IsNullOrEmpty(iniPath))
            {
                _logger.LogWarning("GAME-SETUP", "No client path available");
                return false;
            }

            var dir = Path.GetDirectoryName(iniPath);
            // Creating the ini folder first lets the file be written into a client folder that
            // does not yet have one.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var parser = new IniParserService(';');
            IIniDocument data;
            // An existing file that parses keeps its other sections. A missing or unparsable file
            // leaves the writes in a fresh empty document, so only the keys set in this call are
            // written.
            if (File.Exists(iniPath) && parser.TryParseFile(iniPath, out var parsed) && parsed != null)
            {
                data = parsed;
            }
            else
            {
                data = parser.CreateDocument();
            }

            foreach (var (section, key, value) in writes)
            {
                // GetOrCreateSection means the first write to a new document builds the section
                // from nothing.
                var sec = data.GetOrCreateSection(section);
                sec.SetValue(key, value.ToString());
                _logger.LogInfo("GAME-SETUP", $"Set [{section}]/{key} to {value}");
            }

            // The document is written once, after all keys are set. An exception thrown while
            // setting keys therefore leaves the file untouched.
            parser.WriteToFile(data, iniPath, true);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError("GAME-SETUP", "Failed to write GameSetUp.ini", ex);
            return false;
        }
    }

    /// <summary>
    /// Resolves the full path to ini\GameSetUp.ini for the given client.
    /// </summary>
    private string? GetGameSetUpPath(string? clientPath)
    {
        // A caller's path wins even when it is an empty string. That empty string then yields
        // null, because only a null argument falls back to the selected client.
        var basePath = clientPath ?? _stateService.SelectedClient?.ClientPath;
        if (string.IsNullOrEmpty(basePath))
            return null;

        // For a base path of Games\Client1 the result is Games\Client1\ini\GameSetUp.ini.
        return Path.Combine(basePath, IniSubfolder, GameSetUpFileName);
    }
}
