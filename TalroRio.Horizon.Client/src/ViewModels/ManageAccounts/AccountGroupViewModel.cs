/*
 * Holds the accounts of one server under a collapsible heading and offers bulk commands for them.
 * Check and uncheck apply to each item in Accounts, while removing the whole group is passed to
 * the parent view model along with this group.
 */
using System.Collections.ObjectModel;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System.Windows.Input;

namespace TalroRio.Horizon.Client.ViewModels.ManageAccounts;

/// <summary>
/// ViewModel for a group of accounts from the same server.
/// </summary>
public class AccountGroupViewModel : ViewModelBase
{
    private readonly ManageAccountsViewModel _parentViewModel;
    /// <summary>
    /// Starts true, so a new group shows its accounts until the user collapses it.
    /// </summary>
    private bool _isExpanded = true;

    public string ServerId { get; }
    public string ServerName { get; }

    /// <summary>
    /// Starts empty and is filled from outside; on an empty group, select all and deselect all do
    /// nothing.
    /// </summary>
    public ObservableCollection<AccountItemViewModel> Accounts { get; } = new();

    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    public ICommand RemoveAllAccountsCommand { get; }
    public ICommand SelectAllCommand { get; }
    public ICommand DeselectAllCommand { get; }

    public AccountGroupViewModel(string serverId, string serverName, ManageAccountsViewModel parentViewModel)
    {
        ServerId = serverId;
        ServerName = serverName;
        _parentViewModel = parentViewModel;

        // The parent does the removal and receives this group so it knows which accounts to
        // remove.
        RemoveAllAccountsCommand = ReactiveCommand.CreateFromTask(() => _parentViewModel.RemoveAllAccountsFromGroupAsync(this));
        SelectAllCommand = ReactiveCommand.Create(() => SelectAll());
        DeselectAllCommand = ReactiveCommand.Create(() => DeselectAll());
    }

    private void SelectAll()
    {
        foreach (var account in Accounts)
        {
            // Each item's IsChecked setter calls the parent's UpdateCheckedCount, so checking a
            // group of five accounts triggers five recounts.
            account.IsChecked = true;
        }
    }

    private void DeselectAll()
    {
        foreach (var account in Accounts)
        {
            account.IsChecked = false;
        }
    }
}
