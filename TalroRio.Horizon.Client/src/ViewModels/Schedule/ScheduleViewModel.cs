using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Avalonia.Threading;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Schedule
{
    public class ScheduleViewModel : ViewModelBase
    {
        private readonly IStateService _stateService;
        private readonly IServerEventsService _serverEventsService;
        private readonly ILauncherSettingsService _settingsService;
        private readonly ILoggingService _logger;
        private readonly Timer _countdownTimer;

        private string _serverName = "No Server Selected";
        private string _nextEventName = string.Empty;
        private string _nextEventStartTime = string.Empty;
        private string _nextEventCountdown = string.Empty;
        private bool _hasNextEvent;
        private bool _hasActiveEvent;
        private string _activeEventName = string.Empty;
        private string _activeEventTimeRemaining = string.Empty;
        private string _activeEventTimeRange = string.Empty;
        private bool _alarmEnabled;
        private string? _alarmFiredForEventKey;

        public string ServerName
        {
            get => _serverName;
            set => this.RaiseAndSetIfChanged(ref _serverName, value);
        }

        public string NextEventName
        {
            get => _nextEventName;
            set => this.RaiseAndSetIfChanged(ref _nextEventName, value);
        }

        public string NextEventStartTime
        {
            get => _nextEventStartTime;
            set => this.RaiseAndSetIfChanged(ref _nextEventStartTime, value);
        }

        public string NextEventCountdown
        {
            get => _nextEventCountdown;
            set => this.RaiseAndSetIfChanged(ref _nextEventCountdown, value);
        }

        public bool HasNextEvent
        {
            get => _hasNextEvent;
            set => this.RaiseAndSetIfChanged(ref _hasNextEvent, value);
        }

        public bool HasActiveEvent
        {
            get => _hasActiveEvent;
            set => this.RaiseAndSetIfChanged(ref _hasActiveEvent, value);
        }

        public string ActiveEventName
        {
            get => _activeEventName;
            set => this.RaiseAndSetIfChanged(ref _activeEventName, value);
        }

        public string ActiveEventTimeRemaining
        {
            get => _activeEventTimeRemaining;
            set => this.RaiseAndSetIfChanged(ref _activeEventTimeRemaining, value);
        }

        public string ActiveEventTimeRange
        {
            get => _activeEventTimeRange;
            set => this.RaiseAndSetIfChanged(ref _activeEventTimeRange, value);
        }

        public bool AlarmEnabled
        {
            get => _alarmEnabled;
            private set => this.RaiseAndSetIfChanged(ref _alarmEnabled, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleAlarmCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> TestAlarmCommand { get; }

        public ObservableCollection<ScheduleEvent> Events { get; } = new();
        public ObservableCollection<ScheduleEvent> UpcomingEvents { get; } = new();
        // Upcoming is Events.Skip(1) -- recomputed when Events changes.

        public bool IsDebugBuild
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public ScheduleViewModel(
            IStateService stateService,
            IServerEventsService serverEventsService,
            ILauncherSettingsService settingsService,
            ILoggingService logger)
        {
            _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));
            _serverEventsService = serverEventsService ?? throw new ArgumentNullException(nameof(serverEventsService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _alarmEnabled = _settingsService.Settings.EventAlarmEnabled;

            ToggleAlarmCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                AlarmEnabled = !AlarmEnabled;
                _alarmFiredForEventKey = null; // re-arm for the current next event
                await _settingsService.SetEventAlarmEnabledAsync(AlarmEnabled);
            });
            TestAlarmCommand = ReactiveCommand.Create(PlayAlarm);

            // Initialize countdown timer (updates every second)
            _countdownTimer = new Timer(1000);
            ElapsedEventHandler timerHandler = (s, e) => Dispatcher.UIThread.Post(UpdateCountdown);
            _countdownTimer.Elapsed += timerHandler;
            _countdownTimer.Start();

            // Subscribe to server selection changes from StateService
            _stateService.ServerChanged += OnServerChanged;
            Disposables.Add(System.Reactive.Disposables.Disposable.Create(() =>
            {
                _countdownTimer.Stop();
                _countdownTimer.Elapsed -= timerHandler;
                _countdownTimer.Dispose();
                _stateService.ServerChanged -= OnServerChanged;
            }));

            // Load events for initially selected server with config
            if (_stateService.SelectedServer is not null)
            {
                _ = LoadScheduleForServerAsync(_stateService.SelectedServer);
            }
        }

        private void OnServerChanged(PrimalServer? server)
        {
            if (server is not null)
            {
                _ = LoadScheduleForServerAsync(server);
            }
            else
            {
                ServerName = "No Server Selected";
                Events.Clear();
                UpcomingEvents.Clear();
                HasNextEvent = false;
                HasActiveEvent = false;
            }
        }

        private async Task LoadScheduleForServerAsync(PrimalServer server)
        {
            ServerName = server.ServerName ?? "Unknown Server";
            Events.Clear();
            UpcomingEvents.Clear();

            var serverConfig = server.ServerConfig;
            if (string.IsNullOrEmpty(serverConfig))
            {
                _logger.LogWarning("SCHEDULE", $"No server config for server: {server.ServerName}");
                HasNextEvent = false;
                return;
            }

            try
            {
                // Fetch next 6 events from server (includes active event + 5 upcoming)
                var fetched = await _serverEventsService.GetNextEventsAsync(serverConfig, count: 6);

                Dispatcher.UIThread.Post(() => {
                    Events.Clear();
                    foreach (var scheduleEvent in fetched)
                    {
                        Events.Add(scheduleEvent);
                    }
                    UpcomingEvents.Clear();
                    foreach (var e in Events.Skip(1))
                        UpcomingEvents.Add(e);

                    UpdateCountdown();
                    _logger.LogDebug("SCHEDULE", $"Loaded {Events.Count} events for server: {server.ServerName}");
                });
            }
            catch (Exception ex)
            {
                _logger.LogError("SCHEDULE", $"Failed to load events for server {server.ServerName}: {ex.Message}", ex);
                HasNextEvent = false;
            }
        }

        private void UpdateCountdown()
        {
            if (!Events.Any())
            {
                HasNextEvent = false;
                HasActiveEvent = false;
                return;
            }

            var nowUtc = DateTimeOffset.UtcNow;

            // Check for active events first
            var activeEvent = Events.FirstOrDefault(e => e.IsActive(nowUtc));

            if (activeEvent is not null)
            {
                HasActiveEvent = true;
                ActiveEventName = activeEvent.Header;
                ActiveEventTimeRange = activeEvent.FormattedTimeRange;

                var remainingTime = activeEvent.EndTime - nowUtc;
                if (remainingTime.TotalHours >= 1)
                {
                    ActiveEventTimeRemaining = $"{(int)remainingTime.TotalHours}h {remainingTime.Minutes}m remaining";
                }
                else if (remainingTime.TotalMinutes >= 1)
                {
                    ActiveEventTimeRemaining = $"{remainingTime.Minutes}m {remainingTime.Seconds}s remaining";
                }
                else
                {
                    ActiveEventTimeRemaining = $"{remainingTime.Seconds}s remaining";
                }
            }
            else
            {
                HasActiveEvent = false;
            }

            // If the first event has ended, trigger refresh
            var firstEvent = Events.FirstOrDefault();
            if (firstEvent != null && firstEvent.EndTime < nowUtc)
            {
                if (_stateService.SelectedServer is not null)
                {
                    _ = LoadScheduleForServerAsync(_stateService.SelectedServer);
                }
                return;
            }

            // Find the next upcoming event (hasn't started yet)
            var nextEvent = Events.FirstOrDefault(e => e.StartTime > nowUtc);

            if (nextEvent == null)
            {
                HasNextEvent = false;
                return;
            }

            HasNextEvent = true;
            NextEventName = nextEvent.Header;
            NextEventStartTime = nextEvent.FormattedTimeRange;

            var timeUntilEvent = nextEvent.StartTime - nowUtc;

            // Remember which event instance this countdown refers to, so the alarm can fire once
            // and re-arm when the next event rolls over.
            var eventKey = nextEvent.StartTime.ToString("O");

            if (timeUntilEvent.TotalDays >= 1)
            {
                NextEventCountdown = $"{(int)timeUntilEvent.TotalDays}d {timeUntilEvent.Hours}h {timeUntilEvent.Minutes}m";
            }
            else if (timeUntilEvent.TotalHours >= 1)
            {
                NextEventCountdown = $"{(int)timeUntilEvent.TotalHours}h {timeUntilEvent.Minutes}m {timeUntilEvent.Seconds}s";
            }
            else
            {
                NextEventCountdown = $"{timeUntilEvent.Minutes}m {timeUntilEvent.Seconds}s";
            }

            // Alarm: once when within 1 minute of the next event starting.
            if (AlarmEnabled && timeUntilEvent.TotalSeconds <= 60 && timeUntilEvent.TotalSeconds > 0)
            {
                if (_alarmFiredForEventKey != eventKey)
                {
                    _alarmFiredForEventKey = eventKey;
                    PlayAlarm();
                }
            }
            else if (timeUntilEvent.TotalSeconds > 60 && _alarmFiredForEventKey == eventKey)
            {
                _alarmFiredForEventKey = null; // missed window; allow a re-fire window
            }
        }

        private void PlayAlarm()
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Sounds", "eventalarm.wav");
#pragma warning disable CA1416 // SoundPlayer is Windows-only; other OSes use a native player
                if (OperatingSystem.IsWindows())
                {
                    using var player = new SoundPlayer(path);
                    player.Play();
                }
                else if (OperatingSystem.IsMacOS())
                {
                    Process.Start("afplay", $"\"{path}\"");
                }
                else if (OperatingSystem.IsLinux())
                {
                    Process.Start("aplay", $"\"{path}\"");
                }
#pragma warning restore CA1416
            }
            catch (Exception ex)
            {
                _logger.LogWarning("SCHEDULE", $"Failed to play alarm: {ex.Message}");
            }
        }

    }
}
