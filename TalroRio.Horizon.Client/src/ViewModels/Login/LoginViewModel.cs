/*
 * Starts a game client for the selected server and client, using stored credentials or asking for
 * them in a login toast. ShowLoginAsync picks the credentials and passes them to
 * HandleLoginAttemptAsync, which checks the input, runs a pre-launch version check, optionally
 * installs a required patch, then launches with QuickStart. After a successful launch, and only
 * when the username is to be kept, SaveCredentialsAsync stores the account and reloads the account
 * list. Failures along the way end the attempt with a centered error toast instead of launching.
 */
using TalroRio.Horizon.Client.ViewModels.Account;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Enums;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System.Reactive;

namespace TalroRio.Horizon.Client.ViewModels.Login;

public class LoginViewModel : ViewModelBase
{
    private readonly IPrimalClientService _gameClientService;
    private readonly IPrimalSoftwareService _softwareService;
    private readonly IToastService _toastService;
    private readonly IStateService _stateService;
    private readonly IAccountService _accountService;
    private readonly ILauncherSettingsService _launcherSettingsService;
    private readonly AccountViewModel _accountViewModel;

    public ReactiveCommand<Unit, Unit> QuickLoginCommand { get; }

    public LoginViewModel(IPrimalClientService gameClientService, IPrimalSoftwareService softwareService, IToastService toastService, IStateService stateService, IAccountService accountService, ILauncherSettingsService launcherSettingsService, AccountViewModel accountViewModel)
    {
        _gameClientService = gameClientService;
        _softwareService = softwareService;
        _toastService = toastService;
        _stateService = stateService;
        _accountService = accountService;
        _launcherSettingsService = launcherSettingsService;
        _accountViewModel = accountViewModel;

        // Enabled only while both a server and a client are selected; HandleLoginAttemptAsync
        // still checks the client again before using it.
        QuickLoginCommand = ReactiveCommand.CreateFromTask(
            ShowLoginAsync,
            this.WhenAnyValue(x => x._stateService.SelectedServer, x => x._stateService.SelectedClient, (server, client) => server is not null && client is not null));
    }

    public async Task ShowLoginAsync()
    {
        try
        {
            // Give the MessageBus time to handle any pending updates from AccountViewModel
            await Task.Delay(100);

            PrimalServer? server = _stateService.SelectedServer;
            PrimalClient? client = _stateService.SelectedClient;
            PrimalAccount? account = _stateService.SelectedAccount;
            // Both values come from ServerName and differ only in their fallbacks; serverId is the
            // key under which credentials are looked up and saved.
            string serverId = server?.ServerName ?? "unknown";
            string serverName = server?.ServerName ?? "Primal";

            // Try to get the actual saved credentials from storage
            if (account is not null)
            {
                // Try to get both username and password from saved credentials
                LoginInfo? savedCredentials = await _accountService.GetSavedCredentialsAsync(serverId, account.Username);
                // Auto-login needs a stored non-empty key. It passes true for both save flags, so
                // a successful launch stores the account again through SaveCredentialsAsync.
                if (savedCredentials is not null && !string.IsNullOrEmpty(savedCredentials.Key))
                {
                    // If we have saved credentials with a password, just use them directly (auto-login)
                    await HandleLoginAttemptAsync(savedCredentials.Username, savedCredentials.Key, true, true, serverId, serverName);
                    return;
                }
            }

            // Otherwise, show the login toast to get credentials from user
            string? savedUsername = account?.Username;
            string? savedPassword = null;
            // True whenever an account is selected, even if no credentials turn out to be stored
            // for it.
            bool hasSavedUsername = account is not null;
            bool hasSavedPassword = false;

            if (account is not null)
            {
                // Reached only when the first lookup gave nothing or an empty key, so this fills
                // the toast with the stored username, that empty or missing key and the stored
                // SavePassword choice.
                LoginInfo? savedCredentials = await _accountService.GetSavedCredentialsAsync(serverId, account.Username);
                if (savedCredentials is not null)
                {
                    savedUsername = savedCredentials.Username;
                    savedPassword = savedCredentials.Key;
                    hasSavedPassword = savedCredentials.SavePassword;
                }
            }

            LoginToastResult? result = await _toastService.ShowLoginToastAsync(
                serverId,
                serverName,
                savedUsername,
                savedPassword,
                hasSavedUsername,
                hasSavedPassword);

            // A null result means the toast was closed without logging in, and nothing further
            // happens.
            if (result is not null)
            {
                await HandleLoginAttemptAsync(result.Username, result.Password, result.SaveUsername, result.SavePassword, serverId, serverName);
            }
        }
        catch (Exception ex)
        {
            _toastService.ShowToastCenterDown("Login Error", $"Failed to show login: {ex.Message}", ToastType.Error);
        }
    }

    private async Task HandleLoginAttemptAsync(string username, string password, bool saveUsername, bool savePassword, string serverId, string serverName)
    {
        try
        {
            // Read again from state because the selection may have changed while a toast was open.
            PrimalClient? client = _stateService.SelectedClient;
            PrimalServer? server = _stateService.SelectedServer;

            if (client is null)
            {
                _toastService.ShowToastCenterDown("Login Error", "No client is available. Please install a client first.", ToastType.Error);
                return;
            }

            // Validate inputs
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                _toastService.ShowToastCenterDown("Login Error", "Please enter both username and password.", ToastType.Error);
                return;
            }

            // Create login info
            LoginInfo loginInfo = new()
            {
                Username = username,
                Key = password,
                ServerId = serverId,
                ServerName = serverName,
                SaveUsername = saveUsername,
                SavePassword = savePassword
            };

            // Pre-launch check: fetch current version and check for updates
            LaunchResult prelaunchResult = await _gameClientService.ValidatePreLaunchAsync(client);

            // Set only after a patch installs here, so the launch call is told it may skip its own
            // version check.
            bool skipSecondCheck = false;

            // Handle version check failure - do not launch the game
            if (prelaunchResult.Status == LaunchStatus.Error)
            {
                _toastService.ShowToastCenterDown("Update Check Failed", $"Could not verify client version: {prelaunchResult.Message}", ToastType.Error);
                return;
            }

            // UpdateRequired without a patch id shows no prompt and goes straight to launching,
            // with the second check still on.
            if (prelaunchResult.Status == LaunchStatus.UpdateRequired && prelaunchResult.PatchIdAvailable is not null)
            {
                // Show update prompt
                UpdatePromptChoice choice = await _toastService.ShowUpdateRequiredPromptAsync(
                    client.ClientName ?? "Game Client",
                    prelaunchResult.CurrentVersion ?? client.CurrentVersion,
                    prelaunchResult.PatchIdAvailable.Value);

                if (choice == UpdatePromptChoice.Cancel)
                {
                    return; // User cancelled
                }

                // User chose to update - install the patch
                _toastService.ShowToastCenterDown("Updating", $"Downloading update for {client.GameType} clients...", ToastType.Info);

                // Sessions of this game type are stopped before the patch is appended; a failure
                // in either step shows an error and nothing is launched.
                try
                {
                    // Stop any running sessions
                    await _gameClientService.StopSessionsByGameTypeAsync(client.GameType);

                    // Install the patch
                    await _softwareService.AppendPatchAsync(prelaunchResult.PatchIdAvailable.Value, client.GameType);

                    _toastService.ShowToastCenterDown("Update Complete", "Update installed successfully. Launching game...", ToastType.Success);
                    skipSecondCheck = true; // We just updated, version should be current
                }
                catch (Exception updateEx)
                {
                    _toastService.ShowToastCenterDown("Update Failed", $"Failed to update: {updateEx.Message}", ToastType.Error);
                    return;
                }
            }

            // Launch the game with only username and key required
            LaunchResult result =
                await _gameClientService.LaunchGameClientWithCheckAsync(client, LaunchOptions.QuickStart, loginInfo, skipSecondCheck);

            // Credentials are kept only after a successful launch and only when saveUsername is
            // set; the password and its save flag travel inside loginInfo.
            if (result.Status == LaunchStatus.Success)
            {
                _toastService.ShowToastCenterDown("Game Launched", $"Starting {client.ClientName} with user {username}", ToastType.Success);

                // Save the username to AccountService if requested
                if (saveUsername)
                {
                    await SaveCredentialsAsync(username, serverId, loginInfo);
                }
            }
            else
            {
                _toastService.ShowToastCenterDown("Launch Failed", result.Message ?? "Failed to launch game", ToastType.Error);
            }
        }
        catch (Exception ex)
        {
            _toastService.ShowToastCenterDown("Login Failed", $"Failed to launch game client: {ex.Message}", ToastType.Error);
        }
    }

    /// <summary>
    /// In Shared PC mode the user must confirm; a null result or a decline skips saving. Any
    /// exception is swallowed, so the launch toast already shown is the last message.
    /// </summary>
    private async Task SaveCredentialsAsync(string username, string serverId, LoginInfo loginInfo)
    {
        try
        {
            // Check if the launcher is in Shared PC Mode
            bool isSharedPCMode = _launcherSettingsService.Settings.SharedPCMode;

            // If in shared PC mode, show warning before saving
            if (isSharedPCMode)
            {
                ConfirmationToastResult confirmResult = await _toastService.ShowConfirmationToastAsync(
                    "Shared PC Mode Active",
                    "Your saved account will be deleted when the launcher closes. Save anyway?",
                    "Save",
                    "Don't Save");

                // Also covers a null result, since a null Confirmed is not true.
                if (confirmResult?.Confirmed != true)
                {
                    return; // User declined to save
                }
            }

            // Save the credentials (username, optional password, and server ID)
            if (await _accountService.SaveAccountAsync(loginInfo))
            {
                // Refresh the AccountViewModel to load the newly saved account
                _accountViewModel.RefreshAccounts();
            }
        }
        catch
        {
            // Silently fail if account saving fails - don't interrupt the game launch
        }
    }
}
