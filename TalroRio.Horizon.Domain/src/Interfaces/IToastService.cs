using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.Interfaces;

/// <summary>
/// The member comments describe the behaviour. Installation and uninstall toasts are keyed by
/// client name and join any toast already open, so start, update and complete calls must use the
/// same name. Uninstall completion auto-dismisses after five seconds. Progress is given on a scale
/// of 0 to 100. The login, creation, confirmation, import and update prompts are awaited until the
/// user responds. Error toasts stay open until dismissed, while ErrorAutoClose closes after five
/// seconds.
/// </summary>
public interface IToastService
{
    /// <summary>
    /// Shows a standard toast notification bottom-left of primary screen.
    /// </summary>
    /// <param name="title">The toast title text</param>
    /// <param name="message">The toast message text</param>
    /// <param name="type">The toast type (determines color/icon)</param>
    void ShowToast(string title, string message, ToastType type = ToastType.Info);

    /// <summary>
    /// Shows a standard toast notification bottom-center of primary screen.
    /// </summary>
    /// <param name="title">The toast title text</param>
    /// <param name="message">The toast message text</param>
    /// <param name="type">The toast type (determines color/icon)</param>
    void ShowToastCenterDown(string title, string message, ToastType type = ToastType.Info);

    /// <summary>
    /// Shows a toast notification for a cancelled operation.
    /// </summary>
    /// <param name="title">The toast title text</param>
    /// <param name="message">The toast message text</param>
    void ShowCancelledToast(string title, string message);

    /// <summary>
    /// Shows a toast notification with progress bar.
    /// </summary>
    /// <param name="title">The toast title text</param>
    /// <param name="message">The toast message text</param>
    /// <param name="progress">Progress value (0-100)</param>
    void ShowProgressToast(string title, string message, float progress);

    /// <summary>
    /// Updates an existing progress toast with new progress value.
    /// </summary>
    /// <param name="id">The toast ID to update</param>
    /// <param name="title">The updated title</param>
    /// <param name="message">The updated message</param>
    /// <param name="progress">Progress value (0-100)</param>
    void UpdateProgressToast(string id, string title, string message, float progress);

    /// <summary>
    /// Starts an installation progress toast with cancel button.
    /// If an installation toast already exists, joins it instead of creating a new one.
    /// </summary>
    /// <param name="clientName">Name of the client being installed</param>
    /// <param name="onCancel">Action to execute when cancel button is clicked</param>
    /// <param name="title">Optional custom title (defaults to "Installing {clientName}")</param>
    void StartInstallationProgress(string clientName, Action? onCancel = null, string? title = null);

    /// <summary>
    /// Updates an installation progress toast with current progress and phase.
    /// </summary>
    /// <param name="clientName">Name of the client being installed</param>
    /// <param name="progress">Current installation progress information</param>
    void UpdateInstallationProgress(string clientName, InstallationProgress progress);

    /// <summary>
    /// Marks an installation toast as completed and auto-dismisses.
    /// </summary>
    /// <param name="clientName">Name of the client</param>
    void CompleteInstallationProgress(string clientName);

    /// <summary>
    /// Marks an installation toast as cancelled and auto-dismisses.
    /// </summary>
    /// <param name="clientName">Name of the client</param>
    void CancelInstallationProgress(string clientName);

    /// <summary>
    /// Marks an installation toast as failed with optional error message.
    /// </summary>
    /// <param name="clientName">Name of the client</param>
    /// <param name="errorMessage">Optional error message</param>
    void FailInstallationProgress(string clientName, string? errorMessage = null);

    /// <summary>
    /// Starts an uninstall progress toast with spinner (no cancel option).
    /// If an uninstall toast already exists, joins it instead of creating a new one.
    /// </summary>
    /// <param name="clientName">Name of the client being uninstalled</param>
    void StartUninstallProgress(string clientName);

    /// <summary>
    /// Marks an uninstall toast as completed and auto-dismisses after 5 seconds.
    /// </summary>
    /// <param name="clientName">Name of the client</param>
    void CompleteUninstallProgress(string clientName);

    /// <summary>
    /// Marks an uninstall toast as failed with optional error message.
    /// </summary>
    /// <param name="clientName">Name of the client</param>
    /// <param name="errorMessage">Optional error message</param>
    void FailUninstallProgress(string clientName, string? errorMessage = null);

    /// <summary>
    /// Checks if there is currently an installation progress toast.
    /// </summary>
    /// <returns>True if an installation toast is active</returns>
    bool HasActiveInstallationProgress();

    /// <summary>
    /// Initializes the toast service with dependency injection.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Shows the login toast and waits for user interaction.
    /// </summary>
    /// <param name="serverId">The server ID to scope credentials to (optional)</param>
    /// <param name="serverName">The server name for display (optional)</param>
    /// <param name="defaultUsername">Default value for username field (optional)</param>
    /// <param name="defaultPassword">Default value for password field (optional)</param>
    /// <param name="defaultSaveUsername">Default state for save username switch (optional)</param>
    /// <param name="defaultSavePassword">Default state for save password switch (optional)</param>
    /// <returns>Login result from user input</returns>
    Task<LoginToastResult> ShowLoginToastAsync(
        string? serverId = null,
        string? serverName = null,
        string? defaultUsername = null,
        string? defaultPassword = null,
        bool defaultSaveUsername = false,
        bool defaultSavePassword = false);

    /// <summary>
    /// Shows the client creation toast and waits for user input.
    /// </summary>
    Task<ClientCreationToastResult> ShowClientCreationToastAsync(string? defaultName = null, string? defaultTab = null, string? gameType = null);

    /// <summary>
    /// Closes the client creation toast if open.
    /// </summary>
    void CloseClientCreationToast();

    /// <summary>
    /// Shows a confirmation toast with Yes/Cancel actions.
    /// </summary>
    Task<ConfirmationToastResult> ShowConfirmationToastAsync(string title, string message, string confirmText = "Yes", string cancelText = "Cancel");

    /// <summary>
    /// Shows an uninstall progress toast with spinning animation.
    /// Executes the uninstall action and marks as complete/failed based on result.
    /// </summary>
    Task<bool> ShowUninstallProgressAsync(string clientName, Func<Task<bool>> uninstallAction);

    /// <summary>
    /// Shows the import settings toast to select a source server and apply settings.
    /// </summary>
    Task<ImportSettingsToastResult> ShowImportSettingsToastAsync(IEnumerable<PrimalClient> compatibleClients);

    /// <summary>
    /// Shows the update required prompt with choices to update now or cancel.
    /// </summary>
    Task<Domain.Enums.UpdatePromptChoice> ShowUpdateRequiredPromptAsync(string clientName, int currentVersion, int availableVersion);
}

/// <summary>
/// Represents the type of toast notification.
/// </summary>
public enum ToastType
{
    /// <summary>
    /// Informational toast (blue/gray background).
    /// </summary>
    Info,

    /// <summary>
    /// Success toast (green background).
    /// </summary>
    Success,

    /// <summary>
    /// Warning toast (yellow/orange background).
    /// </summary>
    Warning,

    /// <summary>
    /// Error toast (red background) - requires user dismissal.
    /// </summary>
    Error,

    /// <summary>
    /// Error Toast (red background) - auto closes in 5s
    /// </summary>
    ErrorAutoClose,

    /// <summary>
    /// Progress toast with progress bar.
    /// </summary>
    Progress
}
