/*
 * Runs a fixed walkthrough of twelve steps as a small state machine over one index. An index of -1
 * means no tutorial is running, and 0 through 11 point into the static step list. StartTutorial
 * sets the index to 0, NextStep and PreviousStep move it and raise StepChanged, and moving past
 * the last step or skipping ends it through EndTutorial. Ending either way stores a completed flag
 * in a JSON file in the user's application data folder. ShouldShowTutorialAsync reads that flag,
 * and ResetTutorialAsync deletes the file so the tutorial shows again.
 */
namespace TalroRio.Horizon.Application.Services.TutorialServices;

/// <summary>
/// Service that manages the client tutorial walkthrough.
/// Tracks tutorial state and provides navigation through tutorial steps.
/// </summary>
public class TutorialService : ITutorialService
{
    private readonly ILoggingService _logger;
    private readonly string _settingsPath;
    
    private bool _isTutorialActive;
    /// <summary>
    /// -1 is the inactive value; EndTutorial restores it, so CurrentStep reads null after the
    /// tutorial ends.
    /// </summary>
    private int _currentStepIndex = -1;

    // All 12 tutorial steps with their targets and positioning
    private static readonly List<TutorialStep> TutorialSteps =
    [
        new(1, null, "Welcome", 
            "Welcome to Emberfall Launcher! Let's show you around.", 
            "Sparkles", TutorialCardPosition.CenterScreen),
            
        new(2, "TutorialTarget_ServerView", "Server Selection", 
            "Select your server here. Different servers may have different communities.", 
            "Server", TutorialCardPosition.TopLeft),
            
        new(3, "TutorialTarget_ClientView", "Client Selection", 
            "Choose your game client. You can have multiple clients installed.", 
            "Gamepad2", TutorialCardPosition.TopLeft),
            
        new(4, "TutorialTarget_ClientSettingsButton", "Client Menu", 
            "Click the menu icon to access client settings, check for updates, apply patches, or remove the client.", 
            "Settings2", TutorialCardPosition.TopLeft),
            
        new(5, "TutorialTarget_AddClientButton", "Add New Client", 
            "Click here to add a new game client. You can install multiple clients for different purposes.", 
            "Plus", TutorialCardPosition.TopLeft),
            
        new(6, "TutorialTarget_AccountView", "Account Selection", 
            "Select or create an account to log in with. Your credentials can be saved for quick access.", 
            "User", TutorialCardPosition.TopLeft),
            
        new(7, "TutorialTarget_LaunchButton", "Launch Game", 
            "Once everything is selected, click here to start the game!", 
            "Play", TutorialCardPosition.TopLeft),
            
        new(8, "TutorialTarget_FavoriteButton", "Add to Favorites", 
            "Click the star to save your current server and client combination as a favorite for quick access later.", 
            "Star", TutorialCardPosition.TopLeft),
            
        new(9, "TutorialTarget_FavoritesBar", "Favorites Bar", 
            "Your saved favorites appear here. Click any favorite to instantly select that server and client combination, then launch with one click!", 
            "Star", TutorialCardPosition.TopLeft),
            
        new(10, "TutorialTarget_LauncherMenu", "Launcher Menu", 
            "Access launcher options from this menu. You can manage clients, check for launcher updates, change themes, and more.", 
            "Menu", TutorialCardPosition.TopLeft),
            
        new(11, "TutorialTarget_DashboardContent", "Dashboard Overview", 
            "The dashboard shows Featured content, News, and the event Schedule. Stay informed about what's happening!", 
            "LayoutDashboard", TutorialCardPosition.TopLeft),
            
        new(12, null, "Complete", 
            "You're all set! Enjoy playing on Emberfall Online.", 
            "PartyPopper", TutorialCardPosition.CenterScreen)
    ];

    /// <summary>
    /// Creates a new instance of TutorialService.
    /// </summary>
    /// <param name="logger">The logging service.</param>
    public TutorialService(ILoggingService logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        
        var launcherDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TalroRio");
        // The data folder is created at construction, so building the service touches the file
        // system even if the tutorial is never used. CreateDirectory does nothing when the folder
        // already exists.
        Directory.CreateDirectory(launcherDataPath);
        _settingsPath = Path.Combine(launcherDataPath, "tutorial-settings.json");
    }

    /// <inheritdoc/>
    public bool IsTutorialActive => _isTutorialActive;

    /// <inheritdoc/>
    public TutorialStep? CurrentStep => _isTutorialActive && _currentStepIndex >= 0 && _currentStepIndex < Steps.Count
        ? Steps[_currentStepIndex]
        : null;

    /// <inheritdoc/>
    public IReadOnlyList<TutorialStep> Steps => TutorialSteps;

    /// <inheritdoc/>
    public int CurrentStepIndex => _currentStepIndex;

    /// <inheritdoc/>
    public event EventHandler<TutorialStepChangedEventArgs>? StepChanged;

    /// <inheritdoc/>
    public event EventHandler? TutorialStarted;

    /// <inheritdoc/>
    public event EventHandler? TutorialCompleted;

    /// <inheritdoc/>
    public void StartTutorial()
    {
        _logger.LogInfo("TUT", "Starting tutorial");
        _isTutorialActive = true;
        // Starting always resets to the first step, even if a tutorial was already running at a
        // later step.
        _currentStepIndex = 0;
        // TutorialStarted is raised before the first StepChanged, so listeners hear of the start
        // before step 1 arrives.
        TutorialStarted?.Invoke(this, EventArgs.Empty);
        RaiseStepChanged();
    }

    /// <inheritdoc/>
    public void NextStep()
    {
        if (!_isTutorialActive)
            return;

        // With 12 steps the last valid index is 11. Calling NextStep at index 11 completes the
        // tutorial instead of moving past the list.
        if (_currentStepIndex < Steps.Count - 1)
        {
            _currentStepIndex++;
            _logger.LogDebug("TUT", $"Advanced to step {_currentStepIndex + 1}: {CurrentStep?.Title}");
            RaiseStepChanged();
        }
        else
        {
            CompleteTutorial();
        }
    }

    /// <inheritdoc/>
    public void PreviousStep()
    {
        if (!_isTutorialActive)
            return;

        // At the first step, going back does nothing and raises no event.
        if (_currentStepIndex > 0)
        {
            _currentStepIndex--;
            _logger.LogDebug("TUT", $"Went back to step {_currentStepIndex + 1}: {CurrentStep?.Title}");
            RaiseStepChanged();
        }
    }

    /// <inheritdoc/>
    public void SkipTutorial()
    {
        _logger.LogInfo("TUT", "Tutorial skipped by user");
        // Skipping uses the same EndTutorial path as completing, so a skipped tutorial is also
        // saved as completed and will not show again until reset.
        EndTutorial();
    }

    /// <inheritdoc/>
    public void CompleteTutorial()
    {
        _logger.LogInfo("TUT", "Tutorial completed");
        EndTutorial();
    }

    /// <inheritdoc/>
    public async Task<bool> ShouldShowTutorialAsync()
    {
        try
        {
            if (!File.Exists(_settingsPath))
            {
                _logger.LogDebug("TUT", "No tutorial settings file found - will show tutorial");
                return true;
            }

            var json = await File.ReadAllTextAsync(_settingsPath).ConfigureAwait(false);
            var settings = System.Text.Json.JsonSerializer.Deserialize<TutorialSettings>(json, _jsonOptions);
            
            // A null result from deserializing or an explicit false both mean the tutorial should
            // show; only true hides it.
            var shouldShow = settings?.TutorialCompleted != true;
            _logger.LogDebug("TUT", $"Tutorial settings loaded - completed: {settings?.TutorialCompleted}, should show: {shouldShow}");
            return shouldShow;
        }
        catch (Exception ex)
        {
            _logger.LogWarning("TUT", "Error reading tutorial settings: " + ex.Message);
            return true; // On error, show tutorial to be safe
        }
    }

    /// <inheritdoc/>
    public async Task ResetTutorialAsync()
    {
        try
        {
            if (File.Exists(_settingsPath))
            {
                // Once the file is gone, the next ShouldShowTutorialAsync call takes the no-file
                // branch and returns true.
                File.Delete(_settingsPath);
                _logger.LogInfo("TUT", "Tutorial settings reset");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("TUT", "Error resetting tutorial settings: " + ex.Message);
        }
        
        // The deletion above is synchronous. Awaiting this already finished task returns at once,
        // and exists only so the method has something to await.
        await Task.CompletedTask;
    }

    private void EndTutorial()
    {
        _isTutorialActive = false;
        _currentStepIndex = -1;
        // The save is started without awaiting, so TutorialCompleted is raised before the file is
        // written. Any save error only reaches the log inside SaveCompletionStatusAsync.
        _ = SaveCompletionStatusAsync();
        TutorialCompleted?.Invoke(this, EventArgs.Empty);
    }

    private async Task SaveCompletionStatusAsync()
    {
        try
        {
            var settings = new TutorialSettings { TutorialCompleted = true };
            var json = System.Text.Json.JsonSerializer.Serialize(settings, _jsonOptions);
            // The whole file is replaced with an indented object holding only TutorialCompleted
            // set to true.
            await File.WriteAllTextAsync(_settingsPath, json).ConfigureAwait(false);
            _logger.LogDebug("TUT", "Tutorial completion status saved");
        }
        catch (Exception ex)
        {
            _logger.LogWarning("TUT", "Error saving tutorial settings: " + ex.Message);
        }
    }

    private void RaiseStepChanged()
    {
        // CurrentStep is null when the tutorial is inactive or the index is out of range, so no
        // StepChanged fires in those states.
        if (CurrentStep is not null)
        {
            // The event carries the step, its zero-based index and the total count. For example,
            // the Client Menu step arrives as index 3 of 12.
            StepChanged?.Invoke(this, new TutorialStepChangedEventArgs(CurrentStep, _currentStepIndex, Steps.Count));
        }
    }

    private class TutorialSettings
    {
        public bool TutorialCompleted { get; set; }
    }

    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true
    };
}
