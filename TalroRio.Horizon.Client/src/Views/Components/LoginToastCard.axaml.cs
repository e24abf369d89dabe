/*
 * A sign-in card that collects a username and password, checks both against a 3–12 character
 * length rule as the user types, and reports the outcome through the Completed event. Each text
 * change runs two passes: one marks too-short fields with the "invalid" style class and sets a
 * helper message, and the other enables the login button only when both fields fit the range.
 * Login, Cancel and Enter in either field all lead to one handler that builds the result. The host
 * seeds the card through SetServerInfo and SetCredentials and reads back ServerId and ServerName.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace TalroRio.Horizon.Client.Views.Components
{
    public partial class LoginToastCard : UserControl
    {
        /// <summary>
        /// Toggled by the reveal button; false means the password is masked.
        /// </summary>
        private bool _isPasswordRevealed = false;
        private string _serverId;
        private string _serverName;
        /// <summary>
        /// Length bounds shared by validation, the helper text and the boxes' MaxLength.
        /// </summary>
        private const int MinLength = 3;
        private const int MaxLength = 12;

        /// <summary>
        /// Raised on each Login or Cancel click and on each accepted Enter press; the host tells
        /// login from cancel by the arguments.
        /// </summary>
        public event EventHandler<LoginToastParams> Completed;

        public LoginToastCard()
        {
            // Must run first, because every control referenced below is created here.
            InitializeComponent();

            LoginButton.Click += OnButtonClick;
            CancelButton.Click += OnButtonClick;
            
            UsernameBox.KeyDown += OnKeyDown;
            PasswordBox.KeyDown += OnKeyDown;
            
            // Add text changed handlers
            UsernameBox.TextChanged += OnTextChanged;
            PasswordBox.TextChanged += OnTextChanged;
            
            // Set max length
            UsernameBox.MaxLength = MaxLength;
            // MaxLength caps typing at 12 characters, so while typing only the lower bound can
            // fail.
            PasswordBox.MaxLength = MaxLength;
            
            // Add change handler for SaveUsernameBox
            SaveUsernameBox.IsCheckedChanged += OnSaveUsernameChanged;
            
            // Add password reveal handler
            PasswordRevealButton.Click += OnPasswordRevealClick;
            
            // Initialize login button state
            UpdateLoginButtonState();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the same 3–12 check as the login button. When it passes, the button's
            // bound command runs if one is set and Completed is raised as for a click; otherwise
            // Enter does nothing.
            if (e.Key == Key.Enter && IsValidLength(UsernameBox.Text) && IsValidLength(PasswordBox.Text))
            {
                // Execute the login command and trigger the button click
                LoginButton.Command?.Execute(LoginButton.CommandParameter);
                OnButtonClick(LoginButton, new RoutedEventArgs());
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Both passes run on every edit because styling and button enabling follow different
            // rules.
            UpdateValidationState();
            UpdateLoginButtonState();
        }

        private bool IsValidLength(string text)
        {
            var length = text?.Length ?? 0;
            // Null counts as length 0, so an empty field is never valid here; for example "ab"
            // gives 2 and false, while "abc" gives 3 and true.
            return length >= MinLength && length <= MaxLength;
        }

        private void UpdateValidationState()
        {
            var usernameLength = UsernameBox.Text?.Length ?? 0;
            var passwordLength = PasswordBox.Text?.Length ?? 0;
            // A field is flagged only when it has some text but too little, so an empty field
            // shows no error even though login stays disabled; "ab" is flagged, "" is not.
            var usernameInvalid = usernameLength > 0 && usernameLength < MinLength;
            var passwordInvalid = passwordLength > 0 && passwordLength < MinLength;

            // Update username box state
            if (usernameInvalid)
            {
                // The Contains check keeps a single "invalid" entry in the class list across
                // repeated edits.
                if (!UsernameBox.Classes.Contains("invalid"))
                    UsernameBox.Classes.Add("invalid");
            }
            else
                UsernameBox.Classes.Remove("invalid");

            // Update password box state
            if (passwordInvalid)
            {
                if (!PasswordBox.Classes.Contains("invalid"))
                    PasswordBox.Classes.Add("invalid");
            }
            else
                PasswordBox.Classes.Remove("invalid");

            // Update validation label
            UpdateHelperText(usernameLength, passwordLength);
        }

        /// <summary>
        /// Picks one message in order: both too short, then username alone, then password alone,
        /// else clears the label; lengths 2 and 1 give the combined message, while 0 and 2 give the
        /// password message.
        /// </summary>
        private void UpdateHelperText(int usernameLength, int passwordLength)
        {
            // Check if both fields are too short
            if (usernameLength > 0 && usernameLength < MinLength && 
                passwordLength > 0 && passwordLength < MinLength)
            {
                ValidationLabel.Text = $"Username and Password must be at least {MinLength} characters each";
                return;
            }
            
            // Check individual fields
            if (usernameLength > 0 && usernameLength < MinLength)
            {
                ValidationLabel.Text = $"Username must be at least {MinLength} characters";
                return;
            }
            
            if (passwordLength > 0 && passwordLength < MinLength)
            {
                ValidationLabel.Text = $"Password must be at least {MinLength} characters";
                return;
            }
            
            // No validation issues
            ValidationLabel.Text = "";
        }

        private void UpdateLoginButtonState()
        {
            var usernameValid = IsValidLength(UsernameBox.Text);
            var passwordValid = IsValidLength(PasswordBox.Text);

            // Only enable login button if both credentials are valid
            LoginButton.IsEnabled = usernameValid && passwordValid;
        }

        private void OnSaveUsernameChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only an explicit true counts.
            var saveUsername = SaveUsernameBox.IsChecked == true;
            // Saving the password depends on saving the username, so the password option is
            // disabled and cleared whenever the username option is off.
            SavePasswordBox.IsEnabled = saveUsername;

            // Reset save password checkbox if save username is unchecked
            if (!saveUsername)
                SavePasswordBox.IsChecked = false;
        }

        private void OnPasswordRevealClick(object sender, RoutedEventArgs e)
        {
            _isPasswordRevealed = !_isPasswordRevealed;
            // '\0' shows the password as plain text and '●' masks it again, while the icon shows
            // the opposite action.
            PasswordBox.PasswordChar = _isPasswordRevealed ? '\0' : '●';
            PasswordRevealIcon.Kind = _isPasswordRevealed ? Lucide.Avalonia.LucideIconKind.EyeOff : Lucide.Avalonia.LucideIconKind.Eye;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only a Button sender produces a result; the Enter path passes LoginButton, so it
            // takes the login branch.
            if (sender is Button button)
            {
                // Login sends the entered text and both save options with the final flag false;
                // Cancel sends nulls and false options with the final flag true.
                var result = button == LoginButton
                    ? new LoginToastParams(
                        UsernameBox.Text,
                        PasswordBox.Text,
                        SaveUsernameBox.IsChecked == true,
                        SavePasswordBox.IsChecked == true,
                        false)
                    : new LoginToastParams(null, null, false, false, true);

                Completed?.Invoke(this, result);
            }
        }

        public void SetServerInfo(string serverId, string serverName)
        {
            _serverId = serverId;
            // The id and name are stored even when empty, but the label changes only for a
            // non-empty name and otherwise keeps its previous text.
            _serverName = serverName;
            
            // Update server label
            if (!string.IsNullOrEmpty(serverName))
                ServerLabel.Text = $"Sign in to {serverName}";
        }

        public string ServerId => _serverId;
        public string ServerName => _serverName;

        public void SetCredentials(string username, string password, bool saveUsername = false, bool savePassword = false)
        {
            UsernameBox.Text = username;
            PasswordBox.Text = password;
            SaveUsernameBox.IsChecked = saveUsername;
            SavePasswordBox.IsEnabled = saveUsername;
            // Applies the same rule as OnSaveUsernameChanged: a saved password is kept only
            // alongside a saved username.
            SavePasswordBox.IsChecked = savePassword && saveUsername;
            // Recomputes the button so that seeded credentials within the length range can be
            // submitted at once.
            UpdateLoginButtonState();
        }

        public void FocusUsername()
        {
            UsernameBox.Focus();
        }

        public void FocusPassword()
        {
            PasswordBox.Focus();
        }
    }
}
