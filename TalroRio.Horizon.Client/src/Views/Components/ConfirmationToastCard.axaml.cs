/*
 * A confirmation card showing a title, a message and two buttons, which reports the user's choice
 * through Completed. Callers fill its text with SetConfirmation, may move focus to either button,
 * and subscribe to Completed; both buttons share one click handler that raises the event with the
 * shown texts and which button was pressed.
 */
namespace TalroRio.Horizon.Client.Views.Components {
    using System;
    using Avalonia;
    
    
    public partial class ConfirmationToastCard : global::Avalonia.Controls.UserControl {
        /// <summary>
        /// Raised on each click of either button, carrying the texts shown at that moment.
        /// </summary>
        public event EventHandler<TalroRio.Horizon.Client.Views.Components.ConfirmationToastParams> Completed;

        public ConfirmationToastCard() {
            this.InitializeComponent(true);
            // Wire up click events
            this.ConfirmButton.Click += OnButtonClick;
            this.CancelButton.Click += OnButtonClick;
            
            // Ensure buttons are focusable
            this.ConfirmButton.Focusable = true;
            this.CancelButton.Focusable = true;
        }

        private void OnButtonClick(object sender, global::Avalonia.Interactivity.RoutedEventArgs e) {
            // A sender that is not a Button raises nothing.
            var button = sender as global::Avalonia.Controls.Button;
            if (button != null) {
                // For these two buttons exactly one flag is true; a Button that is neither would
                // leave both false.
                bool confirmed = button == this.ConfirmButton;
                bool cancelled = button == this.CancelButton;
                
                // Null text or content falls back to empty strings or the default labels, so
                // subscribers never receive null strings.
                Completed?.Invoke(this, new ConfirmationToastParams(
                    TitleText.Text ?? "",
                    MessageText.Text ?? "",
                    ConfirmButton.Content?.ToString() ?? "Yes",
                    CancelButton.Content?.ToString() ?? "Cancel",
                    confirmed,
                    cancelled));
            }
        }

        /// <summary>
        /// Omitted labels default to Yes and Cancel, the same fallbacks the click handler reports.
        /// </summary>
        public void SetConfirmation(string title, string message, string confirmText = "Yes", string cancelText = "Cancel")
        {
            TitleText.Text = title;
            MessageText.Text = message;
            ConfirmButton.Content = confirmText;
            CancelButton.Content = cancelText;
        }
        
        public void FocusConfirmButton()
        {
            // Use Dispatcher to ensure focus happens after layout
            global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                ConfirmButton.Focus(global::Avalonia.Input.NavigationMethod.Unspecified, global::Avalonia.Input.KeyModifiers.None);
            }, global::Avalonia.Threading.DispatcherPriority.Loaded);
        }
        
        public void FocusCancelButton()
        {
            // Use Dispatcher to ensure focus happens after layout
            global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                CancelButton.Focus(global::Avalonia.Input.NavigationMethod.Unspecified, global::Avalonia.Input.KeyModifiers.None);
            }, global::Avalonia.Threading.DispatcherPriority.Loaded);
        }
    }
}
