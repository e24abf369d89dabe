/*
 * Holds the login music volume for one client path. Refresh loads the volume from the login music
 * service, or resets it when no path is given. Each later change of Volume is written back to the
 * service for that path while the view model is marked available.
 */
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Settings
{
    /// <summary>
    /// ViewModel for login music settings in the Settings screen.
    /// Manages volume control for the client's login music.
    /// </summary>
    public class LoginMusicSettingsViewModel : ViewModelBase
    {
        private readonly ILoginMusicService _loginMusicService;
        private readonly ILoggingService _logger;

        private int _volume;
        private bool _isAvailable;
        private string _currentClientPath;

        /// <summary>
        /// Current volume level (0-100).
        /// </summary>
        public int Volume
        {
            get => _volume;
            set
            {
                // Each real change is saved at once. Refresh and Clear set the field directly, so
                // loading a value does not write it back.
                if (_volume != value)
                {
                    this.RaiseAndSetIfChanged(ref _volume, value);
                    SaveVolume();
                }
            }
        }

        /// <summary>
        /// Whether login music is available/playable.
        /// </summary>
        public bool IsAvailable
        {
            get => _isAvailable;
            set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
        }

        public LoginMusicSettingsViewModel(ILoginMusicService loginMusicService, ILoggingService logger)
        {
            _loginMusicService = loginMusicService;
            _logger = logger;
        }

        /// <summary>
        /// Refreshes the ViewModel with the current client state.
        /// </summary>
        public void Refresh(string clientPath = null)
        {
            _currentClientPath = clientPath;

            // Without a client path nothing can be read or saved, so the view shows 0 and saving
            // stays off.
            if (string.IsNullOrEmpty(clientPath))
            {
                IsAvailable = false;
                _volume = 0;
                this.RaisePropertyChanged(nameof(Volume));
                return;
            }

            var volume = _loginMusicService.GetVolume(clientPath);
            
            // A negative result is treated as no stored value: the view still counts as available
            // and shows 20, but nothing is written until the user changes the volume.
            if (volume >= 0)
            {
                IsAvailable = true;
                _volume = volume;
                this.RaisePropertyChanged(nameof(Volume));
                _logger.LogDebug("LOGIN-MUSIC-VM", $"Loaded volume: {volume}");
            }
            else
            {
                IsAvailable = true;
                _volume = 20;
                this.RaisePropertyChanged(nameof(Volume));
                _logger.LogDebug("LOGIN-MUSIC-VM", "Using default volume: 20");
            }
        }

        /// <summary>
        /// Clears the ViewModel state when no client is selected.
        /// </summary>
        public void Clear()
        {
            IsAvailable = false;
            _volume = 0;
            this.RaisePropertyChanged(nameof(Volume));
            _currentClientPath = null;
        }

        private void SaveVolume()
        {
            // Skips saving after Clear or after a Refresh without a path, so volume changes then
            // stay in memory only.
            if (!IsAvailable || string.IsNullOrEmpty(_currentClientPath))
                return;

            // The service reports success as a bool. A failure is only logged, and the shown
            // volume stays as it is.
            var success = _loginMusicService.SetVolume(_volume, _currentClientPath);
            
            if (success)
            {
                _logger.LogDebug("LOGIN-MUSIC-VM", $"Saved volume: {_volume}");
            }
            else
            {
                _logger.LogWarning("LOGIN-MUSIC-VM", $"Failed to save volume: {_volume}");
            }
        }
    }
}
