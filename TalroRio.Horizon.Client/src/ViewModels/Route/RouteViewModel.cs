using System;
using System.Reactive;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Route
{
    public class RouteViewModel : ViewModelBase
    {
        private readonly IStateService _stateService;

        public PrimalProxy[]? Proxies => _stateService.SelectedServer?.Proxies;
        public bool HasProxies => _stateService.SelectedServer?.HasProxies == true;

        public PrimalProxy SelectedProxy
        {
            // Returns null when no route is selected despite the non-nullable type; bindings must
            // tolerate a null selection.
            get => _stateService.SelectedProxy!;
            set
            {
                // Ignore null assignment from binding - this happens when ComboBox clears selection
                // when it can't find the matching item. User should use IStateService.SelectedProxy directly to clear.
                if (value == null)
                {
                    Console.WriteLine($"RouteViewModel: Ignored null assignment from binding (use StateService to clear)");
                    // Re-raise to prevent ComboBox from staying in cleared state
                    this.RaisePropertyChanged();
                    return;
                }
                // The state service raises ProxyChanged, which raises SelectedProxy again via
                // OnSelectedProxyChanged; this extra raise covers the direct path.
                _stateService.SelectedProxy = value;
                // Notify that SelectedProxy changed to trigger button styling updates
                this.RaisePropertyChanged();
            }
        }

        public ReactiveCommand<PrimalProxy, Unit> SelectRouteCommand { get; }

        public RouteViewModel(IStateService stateService)
        {
            _stateService = stateService;

            // The proxy parameter may be null, which clears the selection the same way the
            // server-change reset does.
            SelectRouteCommand = ReactiveCommand.Create<PrimalProxy>(proxy =>
            {
                _stateService.SelectedProxy = proxy;
                Console.WriteLine($"RouteSelector: Route selected via command: {proxy?.Location ?? "None"}");
            });

            _stateService.ProxyChanged += OnSelectedProxyChanged;
            _stateService.ServerChanged += OnServerChanged;

            // Both handlers are removed together on disposal so the long-lived state service holds
            // no reference to this view model.
            Disposables.Add(System.Reactive.Disposables.Disposable.Create(() =>
            {
                _stateService.ProxyChanged -= OnSelectedProxyChanged;
                _stateService.ServerChanged -= OnServerChanged;
            }));

            // Auto-select first route when RouteView is opened with a valid server that has routes
            AutoSelectFirstProxy(_stateService.SelectedServer);
        }

        private void OnServerChanged(PrimalServer? server)
        {
            Console.WriteLine($"RouteViewModel: Server changed to {server?.ServerName ?? "None"}");

            // Reset custom proxy when server changes
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // Clearing before auto-selecting ensures a route from the previous server never
                // stays selected for the new one.
                _stateService.SelectedProxy = null;
                this.RaisePropertyChanged(nameof(Proxies));
                this.RaisePropertyChanged(nameof(HasProxies));
                
                // Auto-select first route if server has valid routes
                AutoSelectFirstProxy(server);
            });
        }

        /// <summary>
        /// Overwrites any current selection with the first route, unlike OnActivated, which only
        /// fills an empty selection.
        /// </summary>
        private void AutoSelectFirstProxy(PrimalServer? server)
        {
            // Auto-select first route if server has routes configured
            if (server?.Proxies is { Length: > 0 })
            {
                _stateService.SelectedProxy = server.Proxies[0];
                Console.WriteLine($"RouteViewModel: Auto-selected first proxy: {server.Proxies[0].Location}");
            }
            else
            {
                // Server has no proxies - direct connection, no explicit selection needed
                Console.WriteLine($"RouteViewModel: Server {server?.ServerName ?? "None"} has no proxies - direct connection will be used");
            }
            // Always notify UI - clears highlight for no-proxy servers
            this.RaisePropertyChanged(nameof(SelectedProxy));
        }

        private void OnSelectedProxyChanged(PrimalProxy? newProxy)
        {
            Console.WriteLine($"RouteSelector: Received proxy change notification - {newProxy?.Location ?? "None"}");
            this.RaisePropertyChanged(nameof(SelectedProxy));
        }

        public void RefreshProxies()
        {
            Console.WriteLine("RouteSelector: Refreshing proxy list...");
            this.RaisePropertyChanged(nameof(Proxies));
            this.RaisePropertyChanged(nameof(HasProxies));
            
            // Auto-select first route on refresh as well
            AutoSelectFirstProxy(_stateService.SelectedServer);
        }

        // Refreshes proxy display when RouteView is activated
        public void OnActivated()
        {
            Console.WriteLine($"RouteViewModel: View activated, selection: {_stateService.SelectedProxy?.Location ?? "None"}");
            
            // Refresh UI elements
            this.RaisePropertyChanged(nameof(Proxies));
            this.RaisePropertyChanged(nameof(HasProxies));

            // If we have proxies and no explicit user selection, select the first one.
            var proxies = _stateService.SelectedServer?.Proxies;
            // Keeps a route the user already picked and only fills in the first route when nothing
            // is selected.
            if (proxies is { Length: > 0 } && _stateService.SelectedProxy == null)
            {
                _stateService.SelectedProxy = proxies[0];
                Console.WriteLine($"RouteViewModel: Auto-selected first proxy on activation: {proxies[0].Location}");
            }

            this.RaisePropertyChanged(nameof(SelectedProxy));
        }
    }
}
