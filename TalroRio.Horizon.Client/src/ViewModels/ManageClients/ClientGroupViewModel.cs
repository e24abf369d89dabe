/*
 * View models for a grouped client list. Each group has a game type, a display label, an expand
 * flag and an observable list of client items. Each item wraps a PrimalClient and exposes its
 * fields for binding. Neither class adds or removes clients itself; each command passes its own
 * instance to the shared ManageClientsViewModel, which does the work.
 */
using System.Collections.ObjectModel;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System.Windows.Input;

namespace TalroRio.Horizon.Client.ViewModels.ManageClients
{
    public class ClientGroupViewModel : ViewModelBase
    {
        private readonly ManageClientsViewModel _parentViewModel;
        /// <summary>
        /// Groups start expanded until the view collapses them.
        /// </summary>
        private bool _isExpanded = true;

        public string GameType { get; }
        public string DisplayName { get; }

        public ObservableCollection<ClientItemViewModel> Clients { get; } = new();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public ICommand AddClientCommand { get; }

        public ClientGroupViewModel(string gameType, ManageClientsViewModel parentViewModel, string? displayName = null)
        {
            GameType = gameType;
            _parentViewModel = parentViewModel;
            // Without a displayName, the first character of gameType is upper-cased, so "racing"
            // becomes "Racing"; gameType must be non-empty because gameType[0] is read.
            DisplayName = displayName ?? char.ToUpper(gameType[0]) + gameType.Substring(1);

            AddClientCommand = ReactiveCommand.CreateFromTask(() =>
            {
                // The parent receives this group instance and carries out the add.
                return _parentViewModel.AddClientToGroupAsync(this);
            });
        }
    }

    public class ClientItemViewModel : ViewModelBase
    {
        private readonly PrimalClient _client;
        private readonly ManageClientsViewModel _parentViewModel;
        private bool _isSelected;

        public PrimalClient Client => _client;

        public string ClientName => _client.ClientName;
        public string ClientPath => _client.ClientPath;
        public string ClientKey => _client.ClientKey;
        public string GameType => _client.GameType;

        public bool IsImported => _client.IsImported;
        /// <summary>
        /// Imported clients show "Unlink" and all others show "Uninstall".
        /// </summary>
        public string RemoveActionText => IsImported ? "Unlink" : "Uninstall";

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public ICommand RemoveClientCommand { get; }

        public ClientItemViewModel(PrimalClient client, ManageClientsViewModel parentViewModel)
        {
            _client = client;
            _parentViewModel = parentViewModel;

            RemoveClientCommand = ReactiveCommand.CreateFromTask(() =>
            {
                // The parent receives this item and carries out the removal.
                return _parentViewModel.RemoveClientAsync(this);
            });
        }
    }
}
