/*
 * Shows a two-tab card for adding a game client: the install tab takes a new client name, and the
 * import tab takes a name plus an existing game folder. Both tabs share one name check, and the
 * outcome goes to the host through Completed, with cancel from either tab reported the same way.
 * Picking a folder runs ValidateImportPath, which stores its result in _isPathValid. That flag
 * gates the import button and the final import. SetGameContext should be called before browsing,
 * since a "beta" game type relaxes the folder check; the progress methods let the host lock the
 * install inputs while work runs.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.IO;
using System.Diagnostics;

namespace TalroRio.Horizon.Client.Views.Components;

public partial class ClientCreationToastCard : UserControl
{
    /// <summary>
    /// Set only by SetGameContext; any value other than "beta" (compared case-insensitively),
    /// including null, keeps the full file and version check.
    /// </summary>
    private string? _gameType;
    /// <summary>
    /// Written only by ValidateImportPath, which runs after a folder is picked; it stays at its
    /// last value until another pick.
    /// </summary>
    private bool _isPathValid;

    /// <summary>
    /// Raised on a successful create, a successful import, and a cancel from either tab; a failed
    /// check shows an error and raises nothing.
    /// </summary>
    public event EventHandler<ClientCreationToastParams>? Completed;

    public ClientCreationToastCard()
    {
        InitializeComponent();
        
        // Install tab events
        CreateButton.Click += OnButtonClick;
        // Both cancel buttons share OnButtonClick, which tells them apart by comparing the sender.
        CancelButton.Click += OnButtonClick;
        ClientNameBox.KeyDown += OnKeyDown;
        ClientNameBox.TextChanged += OnTextChanged;
        
        // Initially disable the create button until valid name is entered
        CreateButton.IsEnabled = !string.IsNullOrWhiteSpace(ClientNameBox.Text);

        // Import tab events
        ImportButton.Click += OnImportButtonClick;
        ImportCancelButton.Click += OnButtonClick;
        BrowseButton.Click += OnBrowseButtonClick;
        // Only the name box is watched here; the path box is filled by the browse handler, which
        // updates the import button itself.
        ImportNameBox.TextChanged += OnImportFieldChanged;
        ImportNameBox.KeyDown += OnImportKeyDown;

        // Tab switching
        InstallTab.Click += OnInstallTabClick;
        ImportTab.Click += OnImportTabClick;
    }

    private void OnInstallTabClick(object? sender, RoutedEventArgs e)
    {
        // The two tab toggles are kept mutually exclusive by hand, so each click sets both toggles
        // and both panels.
        InstallTab.IsChecked = true;
        ImportTab.IsChecked = false;
        InstallPanel.IsVisible = true;
        ImportPanel.IsVisible = false;

        // Hide any validation errors from the other tab
        HideValidationError();
        HideImportValidationError();
    }

    private void OnImportTabClick(object? sender, RoutedEventArgs e)
    {
        ImportTab.IsChecked = true;
        InstallTab.IsChecked = false;
        ImportPanel.IsVisible = true;
        InstallPanel.IsVisible = false;

        // Hide any validation errors from the other tab
        HideValidationError();
        HideImportValidationError();
    }

    public void SetDefaultTab(string tab)
    {
        if (string.Equals(tab, "import", StringComparison.OrdinalIgnoreCase))
        {
            // The tab handlers ignore their arguments, so passing a null sender is enough to
            // switch tabs in code.
            OnImportTabClick(null, new RoutedEventArgs());
        }
        else
        {
            OnInstallTabClick(null, new RoutedEventArgs());
        }
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // The check here repeats the one that enables CreateButton, so Enter never acts while the
        // button would be disabled; any bound Command runs before the click logic.
        if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(ClientNameBox.Text))
        {
            CreateButton.Command?.Execute(CreateButton.CommandParameter);
            OnButtonClick(CreateButton, new RoutedEventArgs());
        }
    }

    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Hide validation error when user starts typing
        HideValidationError();
        
        // Enable/disable create button based on whether name is not empty or whitespace
        CreateButton.IsEnabled = !string.IsNullOrWhiteSpace(ClientNameBox.Text);
    }

    private void OnButtonClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            if (button == CreateButton)
            {
                // Trimming comes before validation, so "  ab  " is checked as "ab" (length 2) and
                // passes.
                var clientName = ClientNameBox.Text?.Trim();
                var validationError = ValidateClientName(clientName);
                if (validationError != null)
                {
                    ShowValidationError(validationError);
                    return;
                }
                
                // The null-forgiving operator holds because ValidateClientName returns an error
                // for null or whitespace names.
                Completed?.Invoke(this, new ClientCreationToastParams(clientName!, false));
            }
            else if (button == CancelButton || button == ImportCancelButton)
            {
                // A cancel sends no name; the host tells it apart from a create by the second
                // argument.
                Completed?.Invoke(this, new ClientCreationToastParams(null, true));
            }
        }
    }

    private async void OnBrowseButtonClick(object? sender, RoutedEventArgs e)
    {
        // The catch keeps picker failures from escaping this async void handler and only logs
        // them.
        try
        {
            var topLevel = TopLevel.GetTopLevel(this);
            // There is no top level while the card is not attached to a window, so browsing does
            // nothing then.
            if (topLevel == null) return;

            var result = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "Select Game Folder",
                AllowMultiple = false
            });

            // A dismissed dialog returns an empty list, leaving the previous path and its validity
            // unchanged.
            if (result.Count > 0 && result[0] is { } folder)
            {
                var folderPath = folder.Path.LocalPath;
                ImportPathBox.Text = folderPath;

                // Pre-fill client name from folder name if name is empty
                if (string.IsNullOrWhiteSpace(ImportNameBox.Text))
                {
                    // A name already typed is kept; only an empty name takes the folder's name.
                    ImportNameBox.Text = folder.Name;
                }

                // Validate the selected path
                ValidateImportPath(folderPath);
                // Validation must run first so the button state reads the fresh _isPathValid.
                UpdateImportButtonState();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ClientCreationToastCard: Error opening folder picker: {ex.Message}");
        }
    }

    private void ValidateImportPath(string path)
    {
        // Every branch sets _isPathValid before returning, so a stale true cannot survive a failed
        // check.
        if (string.IsNullOrWhiteSpace(path))
        {
            _isPathValid = false;
            HideImportValidationError();
            return;
        }

        if (!Directory.Exists(path))
        {
            _isPathValid = false;
            ShowImportValidationError("Please select a valid Stormhold Online folder.");
            return;
        }

        // For beta, skip file validation — just require the folder to exist
        if (string.Equals(_gameType, "beta", StringComparison.OrdinalIgnoreCase))
        {
            _isPathValid = true;
            HideImportValidationError();
            return;
        }

        // Check for required files
        var requiredFiles = new[] { "Conquer.exe", "connect.json", "warden.dll" };
        // All three files must exist; the first missing one stops the check.
        foreach (var file in requiredFiles)
        {
            if (!File.Exists(Path.Combine(path, file)))
            {
                _isPathValid = false;
                ShowImportValidationError("Please select a valid Stormhold Online folder.");
                return;
            }
        }

        // Check if Conquer.exe has a valid version
        try
        {
            var exePath = Path.Combine(path, "Conquer.exe");
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
            var version = $"{fileVersionInfo.FileMajorPart}.{fileVersionInfo.FileMinorPart}.{fileVersionInfo.FileBuildPart}.{fileVersionInfo.FilePrivatePart}";

            if (string.IsNullOrEmpty(version) || version == "0.0.0.0")
            {
                _isPathValid = false;
                ShowImportValidationError("Please select a valid Stormhold Online folder.");
                return;
            }
        }
        catch
        {
            // Any failure while reading the version info counts as an invalid folder.
            _isPathValid = false;
            ShowImportValidationError("Please select a valid Stormhold Online folder.");
            return;
        }

        _isPathValid = true;
        HideImportValidationError();
    }

    private void OnImportFieldChanged(object? sender, TextChangedEventArgs e)
    {
        // Editing the name clears the error but does not re-check the folder; the button state
        // still uses the stored flag.
        HideImportValidationError();
        UpdateImportButtonState();
    }

    private void OnImportKeyDown(object? sender, KeyEventArgs e)
    {
        // Unlike the install tab, Enter here obeys the button's enabled state directly.
        if (e.Key == Key.Enter && ImportButton.IsEnabled)
        {
            OnImportButtonClick(ImportButton, new RoutedEventArgs());
        }
    }

    private void OnImportButtonClick(object? sender, RoutedEventArgs e)
    {
        var clientName = ImportNameBox.Text?.Trim();
        var clientPath = ImportPathBox.Text?.Trim();

        // The name is checked first, so a bad name is reported even when the folder is also
        // invalid.
        var validationError = ValidateClientName(clientName);
        if (validationError != null)
        {
            ShowImportValidationError(validationError);
            return;
        }

        // The folder is checked again here because this handler is reached from both the button
        // and the Enter key.
        if (string.IsNullOrWhiteSpace(clientPath) || !_isPathValid)
        {
            ShowImportValidationError("Please select a valid game folder.");
            return;
        }

        Completed?.Invoke(this, new ClientCreationToastParams(clientName!, false, false, true, clientPath));
    }

    private void UpdateImportButtonState()
    {
        ImportButton.IsEnabled = !string.IsNullOrWhiteSpace(ImportNameBox.Text)
                                 && !string.IsNullOrWhiteSpace(ImportPathBox.Text)
                                 && _isPathValid;
    }

    /// <summary>
    /// Returns the first failing rule's message, or null when the name is valid. For example, "a"
    /// fails the length rule, a 51-character name is too long, and "my/client" fails because '/' is
    /// in the platform's invalid file-name characters.
    /// </summary>
    private static string? ValidateClientName(string? clientName)
    {
        if (string.IsNullOrWhiteSpace(clientName))
        {
            return "Client name cannot be empty.";
        }

        if (clientName.Length < 2)
        {
            return "Client name must be at least 2 characters long.";
        }

        if (clientName.Length > 50)
        {
            return "Client name cannot exceed 50 characters.";
        }

        // Check for invalid characters
        var invalidChars = Path.GetInvalidFileNameChars();
        if (clientName.IndexOfAny(invalidChars) >= 0)
        {
            return "Client name contains invalid characters.";
        }

        return null; // Valid
    }

    public void ShowValidationError(string message)
    {
        ValidationText.Text = message;
        ValidationText.IsVisible = true;
    }

    public void HideValidationError()
    {
        ValidationText.IsVisible = false;
    }
    
    public void ShowImportValidationError(string message)
    {
        ImportValidationText.Text = message;
        ImportValidationText.IsVisible = true;
    }

    public void HideImportValidationError()
    {
        ImportValidationText.IsVisible = false;
    }

    /// <summary>
    /// Hides ButtonPanel and disables only the install name box; the import tab's controls are left
    /// as they are.
    /// </summary>
    public void ShowProgress(string message = "Installing client...")
    {
        ProgressText.Text = message;
        ProgressPanel.IsVisible = true;
        ButtonPanel.IsVisible = false;
        ClientNameBox.IsEnabled = false;
    }

    public void HideProgress()
    {
        // Undoes ShowProgress, restoring ButtonPanel and re-enabling the install name box.
        ProgressPanel.IsVisible = false;
        ButtonPanel.IsVisible = true;
        ClientNameBox.IsEnabled = true;
    }

    public void UpdateProgress(string message)
    {
        ProgressText.Text = message;
    }

    public void FocusClientName()
    {
        // Focus follows whichever tab panel is currently visible.
        if (InstallPanel.IsVisible)
        {
            ClientNameBox.Focus();
        }
        else
        {
            ImportNameBox.Focus();
        }
    }

    public void SetClientName(string name)
    {
        ClientNameBox.Text = name;
    }

    public void SetGameContext(string gameType)
    {
        // The next folder pick uses this value; a folder already validated is not re-checked.
        _gameType = gameType;
    }
}
