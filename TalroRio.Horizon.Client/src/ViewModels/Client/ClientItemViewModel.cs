using Avalonia.Controls;
using Avalonia.Interactivity;
using TalroRio.Horizon.Client.ViewModels.Login;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System;
using System.Reactive;

namespace TalroRio.Horizon.Client.ViewModels.Client
{
    /// <summary>
    /// One row in the client list. Shown only by the constructor here, it always holds a real
    /// client with IsCreateNewOption and IsSeparator both false. Selection state lives in
    /// IStateService and is never cached on the row.
    /// </summary>
    public class ClientItemViewModel : ReactiveObject
    {
        private readonly IStateService _stateService;

        // Core data properties
        public PrimalClient Client { get; }
        public LoginViewModel LoginViewModel { get; }
        public string DisplayName { get; }
        public bool IsCreateNewOption { get; }
        public bool IsSeparator { get; }

        // Uninstall button functionality
        public bool HasUninstallButton => Client != null && !IsCreateNewOption && !IsSeparator;

        // Determines if client is imported (for different UI actions)
        public bool IsImported => Client?.IsImported == true;

        // Returns appropriate action text based on client type
        public string RemoveActionText => IsImported ? "Unlink" : "Uninstall";

        // Commands
        public ReactiveCommand<PrimalClient, Unit> UninstallCommand { get; set; }
        public ReactiveCommand<Unit, Unit> SelectCommand { get; set; }
        public ReactiveCommand<Unit, Unit> CreateNewClientCommand { get; set; }
        public ReactiveCommand<Control, Unit> OpenClientSettingsCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ManualLoginCommand { get; }

        // Returns true if this client is currently selected
        public bool IsSelected => _stateService.SelectedClient == Client;

        /// <summary>
        /// The constructor subscribes to ClientChanged on a shared state service and never
        /// unsubscribes, so the row stays referenced as long as that service lives. Rebuilding the
        /// list therefore adds handlers and never removes any.
        /// </summary>
        public ClientItemViewModel(
            PrimalClient client,
            IStateService stateService,
            LoginViewModel loginViewModel,
            ReactiveCommand<PrimalClient, Unit> uninstallCommand = null)
        {
            Client = client;
            _stateService = stateService;
            LoginViewModel = loginViewModel;

            // client is dereferenced here, so a null client throws. The later null checks on
            // Client never fire for rows built by this constructor.
            DisplayName = client.ClientName ?? "Unknown Client";
            IsCreateNewOption = false;
            IsSeparator = false;
            UninstallCommand = uninstallCommand;

            // Subscribe to client changes to update selection
            _stateService.ClientChanged += OnSelectedClientChanged;

            // Assigning SelectedClient is expected to raise ClientChanged, which makes every row
            // re-evaluate IsSelected through OnSelectedClientChanged.
            SelectCommand = ReactiveCommand.Create(() =>
            {
                if (Client != null)
                {
                    _stateService.SelectedClient = Client;
                }
            });

            OpenClientSettingsCommand = ReactiveCommand.Create<Avalonia.Controls.Control>(control =>
            {
                // Reads the view model from the control's DataContext, not from this, so the
                // logged name is whatever the passed control is bound to.
                var vm = (control as Avalonia.StyledElement)?.DataContext as ClientItemViewModel;
                System.Console.WriteLine($"Opening settings for client: {vm?.Client?.ClientName}");
            });

            // Forwards to the shared LoginViewModel. Execute() returns a cold observable, so it is
            // subscribed here to start the inner command.
            ManualLoginCommand = ReactiveCommand.Create(() =>
            {
                LoginViewModel.QuickLoginCommand.Execute().Subscribe();
            });
        }

        // Event handler for client changes to notify UI of selection changes
        private void OnSelectedClientChanged(PrimalClient selectedClient)
        {
            // Notify the UI that the IsSelected property has changed
            this.RaisePropertyChanged(nameof(IsSelected));
        }
    }
}
