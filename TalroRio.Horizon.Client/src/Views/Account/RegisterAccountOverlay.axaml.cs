/*
 * Shows an account-registration web page inside an embedded CEF browser, restyles it so only the
 * registration form is visible, and turns the page's registration outcome into desktop UI. The
 * browser is created the first time the control becomes visible. After each page load a script is
 * injected that keeps the form, preselects a server, and wraps fetch and XMLHttpRequest so
 * registration responses come back as tagged console messages. OnBrowserConsoleMessage reads those
 * tags: success switches to a save-account panel and an error shows a toast. The host listens to
 * CloseRequested and SaveAccountRequested, and Cleanup disposes the browser and resets state so
 * the overlay can be shown again.
 */
using System;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Client.Helpers;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using Xilium.CefGlue.Avalonia;
using Xilium.CefGlue.Common.Events;

namespace TalroRio.Horizon.Client.Views.Account;

/// <summary>
/// Overlay control for registering a new account using embedded CEF WebView
/// </summary>
public partial class RegisterAccountOverlay : UserControl
{
    /// <summary>
    /// Assigned to the browser in InitializeBrowser. Every page load from this address ends in
    /// OnBrowserLoadEnd, which injects the form and theme scripts.
    /// </summary>
    private const string RegistrationUrl = "https://registration.example/account/register";

    /// <summary>
    /// Raised by the close button, the backdrop, both save-panel buttons, and a success message
    /// that carries no username. The control never hides itself, so closing is up to whoever
    /// handles this event.
    /// </summary>
    public event EventHandler? CloseRequested;
    /// <summary>
    /// Raised only from YesSaveButton_Click with the credentials captured from the page. It is
    /// always followed by CloseRequested.
    /// </summary>
    public event EventHandler<RegistrationCredentials>? SaveAccountRequested;

    /// <summary>
    /// Created in InitializeBrowser and unsubscribed, detached, disposed and set back to null in
    /// Cleanup.
    /// </summary>
    private AvaloniaCefBrowser? _browser;
    /// <summary>
    /// Stops InitializeBrowser from building a second browser each time IsVisible turns true. It is
    /// set only after a browser was created, so a CEF start-up failure leaves it false and the next
    /// show tries again.
    /// </summary>
    private bool _browserInitialized;
    /// <summary>
    /// One-shot latch for the success path. A single registration can produce several success
    /// messages, for example when the injected script has run more than once on one document, and
    /// only the first is acted on until Cleanup clears it.
    /// </summary>
    private bool _registrationHandled;
    /// <summary>
    /// Suppresses further error toasts for two seconds after one is shown. It is also cleared by
    /// Cleanup.
    /// </summary>
    private bool _errorToastShown;
    /// <summary>
    /// Read from RegistrationService when the browser is created and written into the injected
    /// script. When it is null, the script receives an empty string and skips preselection.
    /// </summary>
    private string? _preselectedServerId;
    /// <summary>
    /// Holds the captured credentials between showing the save panel and the user's Yes or No
    /// choice. Cleanup clears it.
    /// </summary>
    private RegistrationCredentials? _pendingCredentials;
    private IThemeService? _themeService;

    public RegisterAccountOverlay()
    {
        // Creating the browser is driven by visibility changes rather than by construction, so
        // building the overlay costs nothing until it is shown.
        InitializeComponent();
        PropertyChanged += OnPropertyChanged;
        // The theme service is optional. If App.Services is null or has no IThemeService, the page
        // simply keeps the colors it got at load time.
        _themeService = App.Services?.GetService<IThemeService>();
        if (_themeService != null)
        {
            _themeService.ThemeChanged += OnThemeChanged;
        }
    }

    /// <summary>
    /// Restyles the already-loaded page live when the app theme changes. It runs only while the
    /// browser exists and the overlay is visible. A theme change made while the overlay is hidden
    /// is not applied until the next page load, because showing the overlay again does not
    /// re-inject styles.
    /// </summary>
    private void OnThemeChanged(AppTheme theme)
    {
        // Re-inject theme styles when theme changes
        if (_browser != null && _browserInitialized && IsVisible)
        {
            // Defers the injection to the Avalonia UI dispatcher queue instead of running it
            // inside the event call.
            Dispatcher.UIThread.Post(() =>
            {
                InjectThemeStyles();
            });
        }
    }

    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Reacts only when IsVisible becomes true. InitializeBrowser returns at once after the
        // first success, so showing the overlay repeatedly does not rebuild the browser.
        if (e.Property == IsVisibleProperty && e.NewValue is true)
        {
            InitializeBrowser();
        }
    }

    /// <summary>
    /// Starts CEF process-wide if needed, then creates the browser, wires its four events and
    /// places it in BrowserContainer. Either failure replaces the loading panel's contents with a
    /// red error message instead of throwing.
    /// </summary>
    private void InitializeBrowser()
    {
        // Already built: the existing browser and its loaded page are reused as they are.
        if (_browserInitialized) return;

        // Initialize CEF
        if (!CefHelper.IsInitialized)
        {
            // CEF is started once through CefHelper. If that fails, the method returns before
            // _browserInitialized is set, so the next time the overlay is shown it retries.
            try
            {
                CefHelper.Initialize();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CEF initialization failed: {ex.Message}");
                // Show error in UI
                if (LoadingPanel != null)
                {
                    // Clears whatever the loading panel held, so only the error text remains
                    // visible.
                    LoadingPanel.Children.Clear();
                    LoadingPanel.Children.Add(new TextBlock
                    {
                        Text = $"WebView failed to initialize: {ex.Message}",
                        Foreground = Brushes.Red,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap
                    });
                }
                return;
            }
        }

        // Get the preselected server from service
        var registrationService = App.Services?.GetService<RegistrationService>();
        // Captured once per browser creation. A preselection changed later in the service reaches
        // the page only after Cleanup and a new initialization.
        _preselectedServerId = registrationService?.PreselectedServerId;

        try
        {
            // Create CEF browser
            _browser = new AvaloniaCefBrowser();
            // These four subscriptions are the same set that Cleanup removes. Adding a handler
            // here means removing it there too.
            _browser.Address = RegistrationUrl;
            _browser.LoadStart += OnBrowserLoadStart;
            _browser.LoadEnd += OnBrowserLoadEnd;
            _browser.AddressChanged += OnBrowserAddressChanged;
            _browser.ConsoleMessage += OnBrowserConsoleMessage;

            // Add browser to container
            if (BrowserContainer != null)
            {
                // If the container is missing, the browser still exists and the flag is still set,
                // but nothing is displayed.
                BrowserContainer.Child = _browser;
            }

            // Set last, so that any exception above leaves the overlay able to try again on its
            // next show.
            _browserInitialized = true;
            Console.WriteLine("CEF browser initialized successfully");
        }
        catch (Exception ex)
        {
            // If the constructor succeeded but a later step threw, _browser may already be
            // assigned while the flag stays false.
            Console.WriteLine($"Failed to initialize CEF browser: {ex.Message}");
            // Show error in UI
            if (LoadingPanel != null)
            {
                LoadingPanel.Children.Clear();
                LoadingPanel.Children.Add(new TextBlock
                {
                    Text = $"Failed to load WebView: {ex.Message}",
                    Foreground = Brushes.Red,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap
                });
            }
        }
    }

    private void OnBrowserLoadStart(object? sender, LoadStartEventArgs e)
    {
        // Controls may only be changed on the Avalonia UI thread, so the change is posted there
        // rather than made directly in the browser callback.
        Dispatcher.UIThread.Post(() =>
        {
            if (LoadingPanel != null)
            {
                LoadingPanel.IsVisible = true;
            }
        });
    }

    /// <summary>
    /// Runs the injection on every load end, so each reload or navigation gets a freshly isolated
    /// and themed form. If the script runs twice on one document, its fetch and XHR wrappers nest
    /// and each response is reported twice, which the two latch fields absorb.
    /// </summary>
    private void OnBrowserLoadEnd(object? sender, LoadEndEventArgs e)
    {
        // Inject JavaScript to isolate the form and preselect the server
        InjectFormFocusScript();

        Dispatcher.UIThread.Post(() =>
        {
            if (LoadingPanel != null)
            {
                LoadingPanel.IsVisible = false;
            }
        });
    }

    /// <summary>
    /// Handles console messages from CEF (for JavaScript debugging and registration success detection)
    /// </summary>
    private void OnBrowserConsoleMessage(object? sender, ConsoleMessageEventArgs e)
    {
        // Check for registration success message (201 status)
        if (e.Message?.StartsWith("PRIMAL_REGISTRATION_SUCCESS:") == true)
        {
            // The message has the form "PRIMAL_REGISTRATION_SUCCESS:{json}". IndexOf finds the
            // tag's own colon first, so colons inside the JSON are kept. For example, the
            // 27-character tag puts that colon at index 27, and the JSON starts at 28.
            try
            {
                // Extract JSON credentials from the message
                var jsonStart = e.Message.IndexOf(':') + 1;
                var jsonData = e.Message.Substring(jsonStart);
                // System.Text.Json matches property names case-sensitively by default, so the keys
                // written by the injected script must match the property names exactly. A JSON
                // literal null yields null credentials, which HandleRegistrationSuccess treats as
                // no credentials.
                var credentials = System.Text.Json.JsonSerializer.Deserialize<RegistrationCredentials>(jsonData);

                Console.WriteLine($"Registration successful for user: {credentials?.Username}");
                // Called from the browser callback. HandleRegistrationSuccess does its UI work
                // through the dispatcher itself.
                HandleRegistrationSuccess(credentials);
            }
            catch (Exception ex)
            {
                // Bad JSON is only logged. The success latch has not been set yet, so a later
                // well-formed success message is still handled.
                Console.WriteLine($"Failed to parse credentials from registration success: {ex.Message}");
            }
        }
        else if (e.Message?.StartsWith("PRIMAL_REGISTRATION_ERROR:") == true)
        {
            // Skip if we've already shown an error (prevent duplicates from nested API calls)
            if (_errorToastShown) return;
            // Set before posting, so a second error arriving before the toast appears is already
            // dropped. The fetch and XHR wrappers can each report the same failed request.
            _errorToastShown = true;

            // Extract error message
            var errorMessage = e.Message.Substring("PRIMAL_REGISTRATION_ERROR:".Length);
            // The error text is everything after the tag. The script sends either the first
            // validation message, the response title, or one of its fixed fallback texts.
            Console.WriteLine($"Registration error: {errorMessage}");

            // Show toast notification for registration error
            Dispatcher.UIThread.Post(async () =>
            {
                // For example, errors at 0 s and 1.5 s produce one toast, while a third at 2.5 s
                // produces another, because the flag is cleared two seconds after the toast is
                // shown.
                ShowErrorToast("Registration Failed", errorMessage);

                // Reset flag after toast duration so new attempts can show errors
                await Task.Delay(2000);
                // Cleanup may already have cleared the flag. Clearing it again here changes
                // nothing.
                _errorToastShown = false;
            });
        }
        else if (e.Message?.StartsWith("PRIMAL_SERVER_PRESELECT:") == true)
        {
            // Log server preselect debug info
            Console.WriteLine($"Server preselect debug: {e.Message}");
        }
        else if (e.Message?.StartsWith("PRIMAL_FETCH_INTERCEPT:") == true ||
                 e.Message?.StartsWith("PRIMAL_XHR_INTERCEPT:") == true)
        {
            // Log request intercept debug info
            Console.WriteLine($"Request intercept: {e.Message}");
        }
        else
        {
            // Every other console message, including the script's own status lines, is echoed to
            // the application console.
            Console.WriteLine($"[CEF Console] {e.Message}");
        }
    }

    /// <summary>
    /// Logs URL changes in the browser
    /// </summary>
    private void OnBrowserAddressChanged(object? sender, string newAddress)
    {
        // Only logs. Navigation does not reset any state, and the next load end re-injects the
        // scripts.
        Console.WriteLine($"Browser address changed to: {newAddress}");
    }

    /// <summary>
    /// Handles successful registration detected from console message (201 status)
    /// </summary>
    private void HandleRegistrationSuccess(RegistrationCredentials? credentials)
    {
        // Repeated success reports for one registration stop here, so the save panel is shown once
        // per overlay session.
        if (_registrationHandled)
        {
            Console.WriteLine("HandleRegistrationSuccess already called, skipping");
            return;
        }
        // Set before posting, so a duplicate call that arrives before the UI work runs is already
        // rejected.
        _registrationHandled = true;

        Dispatcher.UIThread.Post(() =>
        {
            // Show save account panel if we have credentials
            if (credentials != null && !string.IsNullOrEmpty(credentials.Username))
            {
                // Kept so the Yes button can raise SaveAccountRequested later.
                _pendingCredentials = credentials;
                ShowSaveAccountPanel(credentials);
            }
            else
            {
                // No credentials, just close
                Console.WriteLine("No credentials in success response - closing overlay");
                // The overlay asks its host to close without offering to save anything.
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
        });
    }

    /// <summary>
    /// Shows the save account panel after successful registration
    /// </summary>
    private void ShowSaveAccountPanel(RegistrationCredentials credentials)
    {
        // Update header
        if (HeaderText != null)
            HeaderText.Text = "Save Account";
        // Both this panel and the registration panel use the same icon kind, so only the header
        // text distinguishes them.
        if (HeaderIcon != null)
            HeaderIcon.Kind = Lucide.Avalonia.LucideIconKind.UserRoundPlus;

        // Update username/server display
        if (SaveUsernameText != null)
            SaveUsernameText.Text = credentials.Username ?? "Unknown";
        // Falls back from the display name to the server id and then to a fixed label. For
        // example, ServerName "" and ServerId "eu1" show "eu1". The script leaves ServerName empty
        // when the first dropdown entry is selected.
        if (SaveServerText != null)
            SaveServerText.Text = string.IsNullOrEmpty(credentials.ServerName) ? credentials.ServerId ?? "Unknown Server" : credentials.ServerName;

        // Reduce dialog height for save account panel
        if (DialogContainer != null)
            DialogContainer.Height = 380;

        // Show save panel, hide registration panel
        if (RegistrationPanel != null)
            RegistrationPanel.IsVisible = false;
        // The browser is only hidden together with the registration panel. It stays alive until
        // Cleanup.
        if (SaveAccountPanel != null)
            SaveAccountPanel.IsVisible = true;

        // The save panel's height of 380 and the registration height of 730 in
        // ResetToRegistrationPanel are the two sizes the dialog switches between.
        Console.WriteLine($"Showing save account panel for user: {credentials.Username}");
    }

    /// <summary>
    /// Resets the overlay to show registration panel (for reuse)
    /// </summary>
    private void ResetToRegistrationPanel()
    {
        // Reset header
        if (HeaderText != null)
            HeaderText.Text = "Create New Account";
        // Undoes every change made by ShowSaveAccountPanel, so a reopened overlay starts on the
        // registration form at its full height.
        if (HeaderIcon != null)
            HeaderIcon.Kind = Lucide.Avalonia.LucideIconKind.UserRoundPlus;

        // Reset dialog height to original size for browser content
        if (DialogContainer != null)
            DialogContainer.Height = 730;

        // Show registration panel, hide save panel
        if (SaveAccountPanel != null)
            SaveAccountPanel.IsVisible = false;
        // The two panels are toggled together, so exactly one of them is visible after either
        // method runs.
        if (RegistrationPanel != null)
            RegistrationPanel.IsVisible = true;
    }

    /// <summary>
    /// The save event is raised before the close event, so the host already has the credentials
    /// when it handles the close.
    /// </summary>
    private void YesSaveButton_Click(object? sender, RoutedEventArgs e)
    {
        // Null only if the button could be clicked without the save panel having been shown
        // through HandleRegistrationSuccess.
        if (_pendingCredentials != null)
        {
            Console.WriteLine($"User chose to save account: {_pendingCredentials.Username}");
            SaveAccountRequested?.Invoke(this, _pendingCredentials);
        }
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Declining only closes. The pending credentials stay in memory until Cleanup clears them.
    /// </summary>
    private void NoSaveButton_Click(object? sender, RoutedEventArgs e)
    {
        Console.WriteLine("User declined to save account");
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gets the current theme color as CSS hex string
    /// </summary>
    private string GetThemeColor(string resourceKey, string fallback)
    {
        // Looks the key up in the application resources and accepts either a Color or a
        // SolidColorBrush. A missing key, any other resource type, or an exception returns the
        // caller's fallback.
        try
        {
            // A null theme variant is passed, and only application-level resources are searched.
            if (Avalonia.Application.Current?.Resources.TryGetResource(resourceKey, null, out var value) == true)
            {
                if (value is Color color)
                {
                    // Alpha is dropped and only RGB is formatted as two upper-case hex digits
                    // each. For example, a color with alpha 0x80 and RGB 20, 22, 25 hex becomes
                    // "#202225".
                    return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
                }
                if (value is SolidColorBrush brush)
                {
                    var c = brush.Color;
                    // Brush opacity is ignored. Only the brush's color channels are used.
                    return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, and the caller still gets a usable color string.
            Console.WriteLine($"Failed to get theme color {resourceKey}: {ex.Message}");
        }
        return fallback;
    }

    /// <summary>
    /// Builds the CSS string with current theme colors
    /// </summary>
    private string BuildThemeCss()
    {
        // Get theme colors
        var primaryColor = GetThemeColor("Primary", "#202225");
        // Each key has its own literal fallback, so the CSS is always complete even when no theme
        // resources exist.
        var secondaryColor = GetThemeColor("Secondary", "#292b2f");
        var tertiaryColor = GetThemeColor("Tertiary", "#2f3136");
        var textPrimary = GetThemeColor("TextPrimary", "#f2f3f5");
        var textSecondary = GetThemeColor("TextSecondary", "#dbdee1");
        var textMuted = GetThemeColor("TextMuted", "#949ba4");
        var accent = GetThemeColor("Accent", "#e7000b");
        var accentBright = GetThemeColor("AccentBright", "#fb2c36");
        // The border color is read from the QuaternaryDark resource key.
        var borderColor = GetThemeColor("QuaternaryDark", "#40444b");

        // Doubled braces are literal CSS braces inside the interpolated string. The rules hide
        // every body child without data-primal-keep, and the injected script puts that attribute
        // on the form's ancestor chain. body::before paints a full-screen backdrop at z-index
        // 99998, below the form at 99999. Appending 4D or 33 to a six-digit accent gives an
        // eight-digit CSS color with alpha: 0x4D is 77/255, about 30%, and 0x33 is 51/255, 20%.
        // Each rule lists both form selectors that the script searches for.
        return $@"
            /* Create overlay background */
            body::before {{
                content: '';
                position: fixed;
                top: 0;
                left: 0;
                width: 100vw;
                height: 100vh;
                background: {primaryColor};
                z-index: 99998;
            }}

            /* Disable scrolling */
            html, body {{
                overflow: hidden !important;
                margin: 0 !important;
                padding: 0 !important;
                background: {primaryColor} !important;
            }}

            /* Hide all elements that don't have the keep attribute */
            body > *:not([data-primal-keep='true']) {{
                display: none !important;
            }}

            /* Show elements with keep attribute and position them */
            [data-primal-keep='true'] {{
                display: block !important;
                visibility: visible !important;
                opacity: 1 !important;
            }}

            /* The form's direct parent container - center it */
            form.p-6.space-y-6,
            form[data-v-33fb3c86] {{
                position: fixed !important;
                top: 50% !important;
                left: 50% !important;
                transform: translate(-50%, -50%) !important;
                background: {secondaryColor} !important;
                padding: 24px !important;
                border-radius: 8px !important;
                border: 1px solid {accent}4D !important;
                max-width: 420px !important;
                width: calc(100% - 48px) !important;
                box-shadow: 0 25px 50px -12px rgba(0, 0, 0, 0.5) !important;
                max-height: 85vh !important;
                overflow-y: auto !important;
                z-index: 99999 !important;
            }}

            /* Ensure all form children are visible */
            form.p-6.space-y-6 *,
            form[data-v-33fb3c86] * {{
                visibility: visible !important;
                opacity: 1 !important;
            }}

            /* Style labels */
            form.p-6.space-y-6 label,
            form[data-v-33fb3c86] label {{
                color: {textSecondary} !important;
            }}

            /* Style input fields */
            form.p-6.space-y-6 input,
            form.p-6.space-y-6 select,
            form[data-v-33fb3c86] input,
            form[data-v-33fb3c86] select {{
                background: {tertiaryColor} !important;
                border: 1px solid {borderColor} !important;
                color: {textPrimary} !important;
                border-radius: 6px !important;
            }}

            form.p-6.space-y-6 input:focus,
            form.p-6.space-y-6 select:focus,
            form[data-v-33fb3c86] input:focus,
            form[data-v-33fb3c86] select:focus {{
                border-color: {accent} !important;
                outline: none !important;
                box-shadow: 0 0 0 2px {accent}33 !important;
            }}

            form.p-6.space-y-6 input::placeholder,
            form[data-v-33fb3c86] input::placeholder {{
                color: {textMuted} !important;
            }}

            /* Style buttons */
            form.p-6.space-y-6 button[type='submit'],
            form[data-v-33fb3c86] button[type='submit'] {{
                background: {accent} !important;
                border: none !important;
                color: {textPrimary} !important;
                font-weight: 600 !important;
                border-radius: 6px !important;
                cursor: pointer !important;
            }}

            form.p-6.space-y-6 button[type='submit']:hover,
            form[data-v-33fb3c86] button[type='submit']:hover {{
                background: {accentBright} !important;
            }}

            /* Style paragraphs (error/validation messages) */
            form.p-6.space-y-6 p,
            form[data-v-33fb3c86] p {{
                display: block !important;
                margin: 4px 0 !important;
                color: {accentBright} !important;
                font-size: 12px !important;
            }}

            /* Success messages */
            form.p-6.space-y-6 .text-green-500,
            form.p-6.space-y-6 .text-green-400,
            form[data-v-33fb3c86] .text-green-500,
            form[data-v-33fb3c86] .text-green-400 {{
                color: #4ade80 !important;
            }}

            /* Error messages */
            form.p-6.space-y-6 .text-red-500,
            form.p-6.space-y-6 .text-red-400,
            form[data-v-33fb3c86] .text-red-500,
            form[data-v-33fb3c86] .text-red-400 {{
                color: {accentBright} !important;
            }}

            /* Style headings */
            form.p-6.space-y-6 h1,
            form.p-6.space-y-6 h2,
            form.p-6.space-y-6 h3,
            form[data-v-33fb3c86] h1,
            form[data-v-33fb3c86] h2,
            form[data-v-33fb3c86] h3 {{
                color: {textPrimary} !important;
            }}

            /* Style links */
            form.p-6.space-y-6 a,
            form[data-v-33fb3c86] a {{
                color: {accent} !important;
            }}

            form.p-6.space-y-6 a:hover,
            form[data-v-33fb3c86] a:hover {{
                color: {accentBright} !important;
            }}

            /* Style checkboxes */
            form.p-6.space-y-6 input[type='checkbox'],
            form[data-v-33fb3c86] input[type='checkbox'] {{
                accent-color: {accent} !important;
            }}

            /* General text color override */
            form.p-6.space-y-6,
            form[data-v-33fb3c86] {{
                color: {textSecondary} !important;
            }}
        ";
    }

    /// <summary>
    /// Injects/updates CSS styles with current theme colors into the page
    /// </summary>
    private void InjectThemeStyles()
    {
        // Nothing to inject into before the browser exists or after Cleanup.
        if (_browser == null) return;

        // The CSS goes inside a JavaScript template literal. Escaping backticks keeps the literal
        // from ending early, and escaping dollar signs keeps "${" from starting an interpolation.
        var css = BuildThemeCss().Replace("`", "\\`").Replace("$", "\\$");

        // Removes any earlier style element with the same id before adding a new one, so repeated
        // injections replace the previous theme rather than stacking rules.
        var script = $@"
            (function() {{
                var existingStyle = document.getElementById('primal-theme-styles');
                if (existingStyle) {{
                    existingStyle.remove();
                }}
                var style = document.createElement('style');
                style.id = 'primal-theme-styles';
                style.textContent = `{css}`;
                document.head.appendChild(style);
                console.log('Primal theme styles injected/updated');
            }})();
        ";

        try
        {
            // Errors that ExecuteJavaScript raises on the host side are caught and logged. Nothing
            // from the page's execution is returned.
            _browser.ExecuteJavaScript(script);
            Console.WriteLine("Theme styles injected into CEF browser");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to inject theme styles: {ex.Message}");
        }
    }

    /// <summary>
    /// Injects JavaScript that isolates the registration form, preselects the server and watches registration requests
    /// </summary>
    private void InjectFormFocusScript()
    {
        // The whole script is one string executed in the page. If neither form selector matches,
        // the script logs and returns before preselection and before any request wrapping, so no
        // success or error tag can come from that page.
        if (_browser == null) return;

        // The script first puts data-primal-keep on the form and each ancestor up to, but not
        // including, body, so the CSS hide rule spares exactly that branch. A MutationObserver
        // then forces visibility and opacity on element nodes added inside the form. The server id
        // is encoded with JavaScriptEncoder before being placed in a single-quoted literal, so
        // quotes in it cannot end the string. Empty values and the literal
        // "__PRESELECTED_SERVER_ID__" are skipped. Otherwise the first option whose value or text
        // equals the id, ignoring case, is selected, and input and change events are dispatched.
        try
        {
            // Mark the form and its ancestors as "keep", then style/position the form
            var script = $@"
            (function() {{
                // Find the registration form
                var form = document.querySelector('form.p-6.space-y-6') || document.querySelector('form[data-v-33fb3c86]');
                if (!form) {{
                    console.log('Registration form not found');
                    return;
                }}

                // Mark the form and all its ancestors as 'keep'
                var current = form;
                while (current && current !== document.body) {{
                    current.setAttribute('data-primal-keep', 'true');
                    current = current.parentElement;
                }}

                // Watch for dynamically added content (Vue.js validation messages, responses)
                var observer = new MutationObserver(function(mutations) {{
                    mutations.forEach(function(mutation) {{
                        mutation.addedNodes.forEach(function(node) {{
                            if (node.nodeType === 1) {{
                                // Ensure new elements inside form are visible
                                node.style.visibility = 'visible';
                                node.style.opacity = '1';
                            }}
                        }});
                    }});
                }});

                observer.observe(form, {{
                    childList: true,
                    subtree: true,
                    attributes: true
                }});

                // Pre-select server if specified
                var preselectedServerId = '{JavaScriptEncoder.Default.Encode(_preselectedServerId ?? string.Empty)}';
                console.log('PRIMAL_SERVER_PRESELECT: attempting to select server: ' + preselectedServerId);

                var serverSelect = form.querySelector('select#tenant, select[name=""tenant""]');
                console.log('PRIMAL_SERVER_PRESELECT: found server select: ' + (serverSelect ? 'yes' : 'no'));

                if (serverSelect) {{
                    console.log('PRIMAL_SERVER_PRESELECT: server options count: ' + serverSelect.options.length);
                    for (var i = 0; i < serverSelect.options.length; i++) {{
                        console.log('PRIMAL_SERVER_PRESELECT: option ' + i + ': value=' + serverSelect.options[i].value + ', text=' + serverSelect.options[i].text);
                    }}
                }}

                if (preselectedServerId && preselectedServerId !== '' && preselectedServerId !== '__PRESELECTED_SERVER_ID__') {{
                    if (serverSelect) {{
                        var preselectedLower = preselectedServerId.toLowerCase();
                        for (var i = 0; i < serverSelect.options.length; i++) {{
                            var optionValue = serverSelect.options[i].value.toLowerCase();
                            var optionText = serverSelect.options[i].text.toLowerCase();
                            // Match against both value (server ID) and text (display name)
                            if (optionValue === preselectedLower || optionText === preselectedLower) {{
                                serverSelect.selectedIndex = i;
                                // Trigger input and change events for Vue.js reactivity
                                serverSelect.dispatchEvent(new Event('input', {{ bubbles: true }}));
                                serverSelect.dispatchEvent(new Event('change', {{ bubbles: true }}));
                                console.log('PRIMAL_SERVER_PRESELECT: Pre-selected server index ' + i + ': ' + preselectedServerId);
                                break;
                            }}
                        }}
                    }}
                }} else {{
                    console.log('PRIMAL_SERVER_PRESELECT: No server to preselect (value was: ' + preselectedServerId + ')');
                }}

                // Intercept fetch requests to capture registration POST and response status
                var originalFetch = window.fetch;
                window.fetch = function(url, options) {{
                    var isRegistrationPost = options &&
                        options.method &&
                        options.method.toUpperCase() === 'POST' &&
                        url.toString().toLowerCase().indexOf('/register') !== -1;

                    if (isRegistrationPost && options.body) {{
                        console.log('PRIMAL_FETCH_INTERCEPT: Registration POST detected');

                        // Parse the request body to get credentials
                        var requestData = null;
                        try {{
                            requestData = JSON.parse(options.body);
                            console.log('PRIMAL_FETCH_INTERCEPT: Request payload parsed');
                        }} catch (e) {{
                            console.log('PRIMAL_FETCH_INTERCEPT: Failed to parse request body: ' + e.message);
                        }}

                        // Call original fetch and intercept response
                        return originalFetch.apply(this, arguments).then(function(response) {{
                            console.log('PRIMAL_FETCH_INTERCEPT: Response status: ' + response.status);

                            if (response.status === 201 && requestData) {{
                                // Get server ID and name from the dropdown (not in POST payload)
                                var serverSelect = form.querySelector('select#tenant, select[name=""tenant""]');
                                var serverId = serverSelect ? serverSelect.value : '';
                                var serverName = serverSelect && serverSelect.selectedIndex > 0
                                    ? serverSelect.options[serverSelect.selectedIndex].text
                                    : '';

                                var credentials = {{
                                    Username: requestData.username || '',
                                    Password: requestData.password || '',
                                    ServerId: serverId,
                                    ServerName: serverName
                                }};

                                console.log('PRIMAL_REGISTRATION_SUCCESS:' + JSON.stringify(credentials));
                            }} else if (response.status === 400) {{
                                // Clone response to read body without consuming it
                                response.clone().json().then(function(errorData) {{
                                    var errorMessage = 'Registration failed';
                                    if (errorData.errors) {{
                                        // Extract first error message from validation errors
                                        var firstKey = Object.keys(errorData.errors)[0];
                                        if (firstKey && errorData.errors[firstKey].length > 0) {{
                                            errorMessage = errorData.errors[firstKey][0];
                                        }}
                                    }} else if (errorData.title) {{
                                        errorMessage = errorData.title;
                                    }}
                                    console.log('PRIMAL_REGISTRATION_ERROR:' + errorMessage);
                                }}).catch(function(e) {{
                                    console.log('PRIMAL_REGISTRATION_ERROR:Registration failed. Please try again.');
                                }});
                            }}

                            return response;
                        }});
                    }}

                    return originalFetch.apply(this, arguments);
                }};

                // Also intercept XMLHttpRequest for axios/legacy support
                var originalXhrOpen = XMLHttpRequest.prototype.open;
                var originalXhrSend = XMLHttpRequest.prototype.send;

                XMLHttpRequest.prototype.open = function(method, url) {{
                    this._primalMethod = method;
                    this._primalUrl = url;
                    return originalXhrOpen.apply(this, arguments);
                }};

                XMLHttpRequest.prototype.send = function(body) {{
                    var xhr = this;
                    var isRegistrationPost = xhr._primalMethod &&
                        xhr._primalMethod.toUpperCase() === 'POST' &&
                        xhr._primalUrl &&
                        xhr._primalUrl.toString().toLowerCase().indexOf('/register') !== -1;

                    if (isRegistrationPost && body) {{
                        console.log('PRIMAL_XHR_INTERCEPT: Registration POST detected');

                        var requestData = null;
                        try {{
                            requestData = JSON.parse(body);
                            console.log('PRIMAL_XHR_INTERCEPT: Request payload parsed');
                        }} catch (e) {{
                            console.log('PRIMAL_XHR_INTERCEPT: Failed to parse request body: ' + e.message);
                        }}

                        xhr.addEventListener('load', function() {{
                            console.log('PRIMAL_XHR_INTERCEPT: Response status: ' + xhr.status);

                            if (xhr.status === 201 && requestData) {{
                                // Get server ID and name from the dropdown (not in POST payload)
                                var serverSelect = form.querySelector('select#tenant, select[name=""tenant""]');
                                var serverId = serverSelect ? serverSelect.value : '';
                                var serverName = serverSelect && serverSelect.selectedIndex > 0
                                    ? serverSelect.options[serverSelect.selectedIndex].text
                                    : '';

                                var credentials = {{
                                    Username: requestData.username || '',
                                    Password: requestData.password || '',
                                    ServerId: serverId,
                                    ServerName: serverName
                                }};

                                console.log('PRIMAL_REGISTRATION_SUCCESS:' + JSON.stringify(credentials));
                            }} else if (xhr.status === 400) {{
                                try {{
                                    var errorData = JSON.parse(xhr.responseText);
                                    var errorMessage = 'Registration failed';
                                    if (errorData.errors) {{
                                        var firstKey = Object.keys(errorData.errors)[0];
                                        if (firstKey && errorData.errors[firstKey].length > 0) {{
                                            errorMessage = errorData.errors[firstKey][0];
                                        }}
                                    }} else if (errorData.title) {{
                                        errorMessage = errorData.title;
                                    }}
                                    console.log('PRIMAL_REGISTRATION_ERROR:' + errorMessage);
                                }} catch (e) {{
                                    console.log('PRIMAL_REGISTRATION_ERROR:Registration failed. Please try again.');
                                }}
                            }}
                        }});
                    }}

                    return originalXhrSend.apply(this, arguments);
                }};

                console.log('Registration form isolated successfully (in-place method)');
            }})();
        ";

            // The wrappers react only to POST requests whose URL contains "/register" in any case
            // and that have a body parsed as JSON for username and password. On status 201 they
            // read the server select's value, and its text only when the index is above 0, then
            // log the success tag with that JSON. On 400 they log the first message under the
            // first errors key, else the title, else a fixed text. The fetch wrapper reads a
            // cloned response, so the page still gets an unread body. Other statuses log nothing,
            // and responses are passed through unchanged.
            _browser.ExecuteJavaScript(script);
            // The theme styles are injected after this, only when the form script itself ran
            // without a host-side exception.
            Console.WriteLine($"Form focus script injected (preselected server: {_preselectedServerId ?? "none"})");

            // Inject theme styles after the form script
            InjectThemeStyles();
        }
        catch (Exception ex)
        {
            // Covers the form script's ExecuteJavaScript. InjectThemeStyles catches its own
            // failures, so a failure here skips theming for this load only.
            Console.WriteLine($"Failed to inject form focus script: {ex.Message}");
        }
    }

    private void ShowErrorToast(string title, string message)
    {
        // If no toast service is registered, nothing is shown and only the earlier console log
        // records the error.
        var toastService = App.Services?.GetService<IToastService>();
        toastService?.ShowToast(title, message, ToastType.Error);
    }

    /// <summary>
    /// Only asks the host to close. The browser and the latches are released only when Cleanup
    /// runs.
    /// </summary>
    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A press on the backdrop closes the overlay the same way the close button does.
    /// </summary>
    private void Backdrop_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Cleans up the browser and resources. Called when overlay is closed.
    /// </summary>
    public void Cleanup()
    {
        // Reset flags so overlay can be reopened without error toasts from previous session
        _registrationHandled = false;
        // Flags are cleared whether or not a browser exists, so a reopened overlay can show the
        // save panel and error toasts again.
        _errorToastShown = false;
        // Dropping the pending credentials means a later Yes click cannot resend them.
        _pendingCredentials = null;

        // Reset to registration panel for reuse
        ResetToRegistrationPanel();

        // Null when CEF or the browser never started, in which case only the flags and panels are
        // reset.
        if (_browser != null)
        {
            // Unsubscribed before disposal, so browser events that arrive late no longer reach
            // this control.
            _browser.LoadStart -= OnBrowserLoadStart;
            _browser.LoadEnd -= OnBrowserLoadEnd;
            _browser.AddressChanged -= OnBrowserAddressChanged;
            _browser.ConsoleMessage -= OnBrowserConsoleMessage;

            // Remove from container first
            if (BrowserContainer != null)
            {
                // The browser is detached from the visual tree before it is disposed.
                BrowserContainer.Child = null;
            }

            // Disposes the browser, which ends this page session. The next show creates a new
            // browser that loads the URL again.
            _browser.Dispose();
            _browser = null;
            // Clearing this flag is what lets OnPropertyChanged build a new browser, rereading the
            // preselected server, the next time the overlay becomes visible.
            _browserInitialized = false;

            // Logged only when a browser was actually torn down.
            Console.WriteLine("CEF browser cleaned up");
        }
    }
}
