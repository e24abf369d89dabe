/*
 * Keeps the server-selection view in step with a shared state service, and shows a countdown
 * overlay that retries loading the server list while that list is empty. The view model holds no
 * server data of its own. Servers, SelectedServer and SelectedServerStatus read straight from the
 * state service, so most handlers only re-raise change notifications when that service or the
 * status service reports something. Five seconds after construction, an empty list starts retry
 * polling: a one-second timer counts down from ten, then reloads through the selector service.
 * Polling then stops once servers exist, or the countdown starts again. Event subscriptions and
 * the timer are released through Disposables.
 */
using Avalonia.Threading;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Timers;

namespace TalroRio.Horizon.Client.ViewModels.Server
{
    public class ServerViewModel : ViewModelBase
    {
        /// <summary>
        /// Length of the countdown in timer ticks. The timer fires every 1000 ms, so 10 ticks make
        /// about ten seconds between reload attempts.
        /// </summary>
        private const int RetryIntervalSeconds = 10;

        private readonly IStateService _stateService;
        private readonly IServerStatusService _serverStatusService;
        private readonly IPrimalServerSelectorService _serverSelectorService;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick handler posts
        /// its bound-property updates to the UI dispatcher.
        /// </summary>
        private readonly System.Timers.Timer _retryTimer;
        /// <summary>
        /// Null when no server is selected.
        /// </summary>
        public bool? SelectedServerStatus => _stateService.SelectedServer?.Status;
        public ObservableCollection<PrimalServer> Servers => _stateService.Servers;

        private int _retrySecondsRemaining;
        private bool _isCmsUnavailable;

        public bool IsCmsUnavailable
        {
            get => _isCmsUnavailable;
            private set => this.RaiseAndSetIfChanged(ref _isCmsUnavailable, value);
        }

        private string _retryCountdownText = string.Empty;
        public string RetryCountdownText
        {
            get => _retryCountdownText;
            private set => this.RaiseAndSetIfChanged(ref _retryCountdownText, value);
        }

        public PrimalServer SelectedServer
        {
            get => _stateService.SelectedServer;
            set
            {
                // Null writes are ignored, so a view binding that pushes null leaves the shared
                // selection as it was.
                if (value == null) return;
                _stateService.SelectedServer = value;
                this.RaisePropertyChanged(nameof(SelectedServer));
            }
        }

        public ServerViewModel(IStateService stateService, IServerStatusService serverStatusService, IPrimalServerSelectorService serverSelectorService)
        {
            _stateService = stateService;
            _serverStatusService = serverStatusService;
            _serverSelectorService = serverSelectorService;

            // The timer is created stopped. Ticks begin only in StartRetryPolling, and they repeat
            // until Stop is called.
            _retryTimer = new System.Timers.Timer(1000);
            _retryTimer.Elapsed += OnRetryTimerTick;

            // subscribe to changes in the state service
            _stateService.ServerChanged += OnServerChanged;
            _stateService.ServersCollectionChanged += OnServersCollectionChanged;

            // subscribe to status updates
            _serverStatusService.ServerPingCompleted += OnServerPingCompleted;

            // Detaches every handler from the services. The timer is stopped before its handler is
            // removed and it is disposed, so no tick can arrive afterwards.
            Disposables.Add(Disposable.Create(() =>
            {
                _stateService.ServerChanged -= OnServerChanged;
                _stateService.ServersCollectionChanged -= OnServersCollectionChanged;
                _serverStatusService.ServerPingCompleted -= OnServerPingCompleted;
                _retryTimer.Stop();
                _retryTimer.Elapsed -= OnRetryTimerTick;
                _retryTimer.Dispose();
            }));

            // after a short grace period (to let the initial CMS fetch complete),
            // show the retry overlay if no servers are loaded yet
            CheckAfterStartupDelayAsync();
        }

        /// <summary>
        /// Started from the constructor without being awaited. After five seconds it checks the
        /// shared list once. If servers arrived during the delay, polling never starts.
        /// </summary>
        private async Task CheckAfterStartupDelayAsync()
        {
            // give the initial CMS fetch a moment to complete (or fail)
            await Task.Delay(TimeSpan.FromSeconds(5));

            if (_stateService.Servers.Count == 0)
            {
                // The continuation after Task.Delay may run off the UI thread, and
                // StartRetryPolling sets bound properties, so it is posted to the dispatcher.
                Dispatcher.UIThread.Post(StartRetryPolling);
            }
        }

        /// <summary>
        /// Called by the view when it becomes visible. Syncs state and and forces a ping response
        /// </summary>
        public void OnActivated()
        {
            Console.WriteLine($"ServerViewModel: View activated - selection: {_stateService.SelectedServer?.ServerName ?? "None"}");

            // Re-raised so that bindings pick up any state that changed while the view was hidden.
            this.RaisePropertyChanged(nameof(Servers));
            this.RaisePropertyChanged(nameof(SelectedServer));
            this.RaisePropertyChanged(nameof(SelectedServerStatus));
            
            // ping the current selection to get fresh status
            if (_stateService.SelectedServer != null)
            {
                // The task is discarded. The fresh status arrives later through
                // ServerPingCompleted and OnServerPingCompleted.
                _ = _serverStatusService.PingServerAsync(_stateService.SelectedServer);
            }
        }

        /// <summary>
        /// Shows the overlay and starts the count at 10 ("Retrying in 10s..."). Ticks then show 9
        /// down to 1, and the tenth tick reloads.
        /// </summary>
        private void StartRetryPolling()
        {
            IsCmsUnavailable = true;
            _retrySecondsRemaining = RetryIntervalSeconds;
            RetryCountdownText = $"Retrying in {_retrySecondsRemaining}s...";
            _retryTimer.Start();
        }

        private void StopRetryPolling()
        {
            _retryTimer.Stop();
            IsCmsUnavailable = false;
            RetryCountdownText = string.Empty;
        }

        /// <summary>
        /// Runs on a pool thread. Example: the count is 10; after nine ticks it is 1 and the text
        /// reads "Retrying in 1s...". The tenth tick takes it to 0 and goes to the reload branch.
        /// </summary>
        private void OnRetryTimerTick(object? sender, ElapsedEventArgs e)
        {
            _retrySecondsRemaining--;

            if (_retrySecondsRemaining <= 0)
            {
                // The timer is stopped before the reload, so no ticks drive the count negative
                // while the request is in flight.
                _retryTimer.Stop();
                _ = AttemptReloadServersAsync();
            }
            else
            {
                Dispatcher.UIThread.Post(() =>
                {
                    RetryCountdownText = $"Retrying in {_retrySecondsRemaining}s...";
                });
            }
        }

        /// <summary>
        /// A failed request is only logged and is then handled like an empty result. The outcome is
        /// decided on the UI thread from the state service's Servers count, not from the call's
        /// return value.
        /// </summary>
        private async Task AttemptReloadServersAsync()
        {
            try
            {
                await _serverSelectorService.GetServerCollection();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ServerViewModel: CMS retry failed: {ex.Message}");
            }

            Dispatcher.UIThread.Post(() =>
            {
                if (_stateService.Servers.Count > 0)
                {
                    StopRetryPolling();
                }
                else
                {
                    // No servers yet, so the full ten-tick countdown restarts.
                    _retrySecondsRemaining = RetryIntervalSeconds;
                    RetryCountdownText = $"Retrying in {_retrySecondsRemaining}s...";
                    _retryTimer.Start();
                }
            });
        }

        /// <summary>
        /// Both properties are computed from state, so both are re-raised. A non-null new selection
        /// is also pinged so that its status refreshes.
        /// </summary>
        private void OnServerChanged(PrimalServer server)
        {
            this.RaisePropertyChanged(nameof(SelectedServer));
            this.RaisePropertyChanged(nameof(SelectedServerStatus));
            if (server != null)
            {
                Console.WriteLine($"ServerViewModel: Selected server changed to: {server.ServerName}");
                _ = _serverStatusService.PingServerAsync(server);
            }
        }

        private void OnServerPingCompleted(PrimalServer server)
        {
            // Servers are matched by ServerName, not by reference. Ping results for servers other
            // than the current selection are ignored.
            if (_stateService.SelectedServer?.ServerName == server.ServerName)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    this.RaisePropertyChanged(nameof(SelectedServerStatus));
                });
            }
        }

        private void OnServersCollectionChanged()
        {
            // Goes through the setter, which writes the state's own selection back and raises
            // SelectedServer. A null selection is skipped there.
            SelectedServer = _stateService.SelectedServer;
            
            this.RaisePropertyChanged(nameof(Servers));
            this.RaisePropertyChanged(nameof(SelectedServer));

            // A list loaded by any caller ends polling early, but only while the overlay is shown.
            if (_stateService.Servers.Count > 0 && IsCmsUnavailable)
            {
                StopRetryPolling();
            }
        }
    }
}
