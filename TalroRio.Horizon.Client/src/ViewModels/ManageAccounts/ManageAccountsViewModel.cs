/*
 * Loads accounts from the account service and groups them by server into AccountGroups. Groups are
 * ordered by server name, and accounts within a group by username. The user can remove one
 * account, the checked accounts, or every account in a group, each after a confirmation toast.
 * Each removal deletes through the service first, then removes the item from its group on the UI
 * thread and drops the group once it is empty. Item and group view models receive this instance as
 * their parent. CheckedCount is recomputed only when UpdateCheckedCount is called, and it gates
 * RemoveCheckedCommand. Failures go to the console and to an error toast.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Avalonia.Threading;
using TalroRio.Horizon.Client.Services;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Client.ViewModels.ManageAccounts;

public class ManageAccountsViewModel : ViewModelBase
{
    private readonly IAccountService _accountService;
    private readonly INavigationService _navigationService;
    private readonly IToastService _toastService;

    /// <summary>
    /// Gates RemoveSelectedCommand through WhenAnyValue; null disables it.
    /// </summary>
    private AccountItemViewModel? _selectedAccount;
    private bool _isLoading;
    /// <summary>
    /// A cached count that is not tied to the items; it only changes when UpdateCheckedCount or the
    /// public setter runs.
    /// </summary>
    private int _checkedCount;

    public ObservableCollection<AccountGroupViewModel> AccountGroups { get; } = new();

    public AccountItemViewModel? SelectedAccount
    {
        get => _selectedAccount;
        set => this.RaiseAndSetIfChanged(ref _selectedAccount, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    public int CheckedCount
    {
        get => _checkedCount;
        set
        {
            this.RaiseAndSetIfChanged(ref _checkedCount, value);
            // HasCheckedAccounts is computed, so it must be announced by hand. It is raised on
            // every set, even when the count did not change.
            this.RaisePropertyChanged(nameof(HasCheckedAccounts));
        }
    }

    public bool HasCheckedAccounts => CheckedCount > 0;

    // Commands
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveSelectedCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveCheckedCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ManageAccountsViewModel(IAccountService accountService, INavigationService navigationService, IToastService toastService)
    {
        _accountService = accountService;
        _navigationService = navigationService;
        _toastService = toastService;

        // Initialize commands
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAccountsAsync);
        // The second argument is the can-execute stream, so the command is disabled while nothing
        // is selected.
        RemoveSelectedCommand = ReactiveCommand.CreateFromTask(RemoveSelectedAccountAsync,
            this.WhenAnyValue(x => x.SelectedAccount).Select(account => account != null));
        // Enabled only while the cached count is positive, so a stale count can leave the command
        // enabled or disabled wrongly.
        RemoveCheckedCommand = ReactiveCommand.CreateFromTask(RemoveCheckedAccountsAsync,
            this.WhenAnyValue(x => x.CheckedCount).Select(count => count > 0));
        // Close navigates back to whichever view the navigation service had before.
        CloseCommand = ReactiveCommand.Create(Close);

        // Load accounts
        LoadAccountsAsync();
    }

    /// <summary>
    /// Rebuilds AccountGroups from scratch, so a refresh replaces the list rather than appending to
    /// it. IsLoading is reset in finally, so it clears on failure too.
    /// </summary>
    private async Task LoadAccountsAsync()
    {
        IsLoading = true;

        try
        {
            // Cleared before the await, so the list is empty while fetching and may stay empty or
            // partly filled if the service throws.
            AccountGroups.Clear();

            var accounts = await _accountService.GetAccountsAsync();

            // Group accounts by server
            var groupedAccounts = accounts
                .GroupBy(a => new { a.ServerId, a.ServerName })
                .OrderBy(g => g.Key.ServerName);

            foreach (var serverGroup in groupedAccounts)
            {
                // The key holds both ServerId and ServerName. Two servers sharing a name but not
                // an id become separate groups with the same heading.
                var group = new AccountGroupViewModel(serverGroup.Key.ServerId, serverGroup.Key.ServerName, this);

                foreach (var account in serverGroup.OrderBy(a => a.Username))
                {
                    group.Accounts.Add(new AccountItemViewModel(account, this));
                }

                // Each group is fully filled before it is added on the UI thread, so the view
                // never sees a half-built group.
                await Dispatcher.UIThread.InvokeAsync(() => AccountGroups.Add(group));
            }
        }
        catch (Exception ex)
        {
            // Only the message reaches the console; the toast stays generic.
            Console.WriteLine($"ManageAccountsViewModel: Error loading accounts: {ex.Message}");
            _toastService.ShowToast("Error", "Failed to load accounts", ToastType.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The selection is not removed here directly; RemoveAccountAsync still asks for confirmation.
    /// </summary>
    private async Task RemoveSelectedAccountAsync()
    {
        if (SelectedAccount == null) return;

        await RemoveAccountAsync(SelectedAccount);
    }

    private void Close()
    {
        _navigationService.NavigateBack();
    }

    /// <summary>
    /// Nothing here watches IsChecked, so this must run after checks change. Example: two groups
    /// with one checked account each gives 2.
    /// </summary>
    public void UpdateCheckedCount()
    {
        CheckedCount = AccountGroups.SelectMany(g => g.Accounts).Count(a => a.IsChecked);
    }

    private async Task RemoveCheckedAccountsAsync()
    {
        // A snapshot, so removing items from groups inside the loop cannot disturb this
        // enumeration.
        var checkedAccounts = AccountGroups.SelectMany(g => g.Accounts).Where(a => a.IsChecked).ToList();

        if (checkedAccounts.Count == 0) return;

        try
        {
            var confirmationResult = await _toastService.ShowConfirmationToastAsync(
                "Remove Selected Accounts",
                $"Are you sure you want to remove {checkedAccounts.Count} selected account(s)?",
                "Remove",
                "Cancel"
            );

            // A null result and a declined prompt both mean nothing is deleted and the count is
            // not recomputed.
            if (confirmationResult?.Confirmed == true)
            {
                var removedCount = 0;

                foreach (var accountItem in checkedAccounts)
                {
                    try
                    {
                        // Deletion comes first; if it throws, the item stays in its group and is
                        // not counted.
                        await _accountService.DeleteAccountAsync(accountItem.Account);

                        // Remove from groups
                        foreach (var group in AccountGroups.ToList())
                        {
                            if (group.Accounts.Contains(accountItem))
                            {
                                await Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    group.Accounts.Remove(accountItem);
                                    if (group.Accounts.Count == 0)
                                    {
                                        AccountGroups.Remove(group);
                                    }
                                });
                                // An item sits in at most one group, so the search stops at the
                                // first match.
                                break;
                            }
                        }

                        // Example: with 3 checked accounts where one deletion throws, the toast
                        // says "Removed 2 account(s)" and UpdateCheckedCount then yields 1 for the
                        // item still checked.
                        removedCount++;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"ManageAccountsViewModel: Error removing account {accountItem.Username}: {ex.Message}");
                    }
                }

                if (removedCount > 0)
                {
                    _toastService.ShowToast("Success", $"Removed {removedCount} account(s)", ToastType.Success);
                }

                // Clear selection if the selected account was removed
                if (SelectedAccount != null && checkedAccounts.Contains(SelectedAccount))
                {
                    SelectedAccount = null;
                }

                // Recalculate checked count
                UpdateCheckedCount();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ManageAccountsViewModel: Error removing checked accounts: {ex.Message}");
            _toastService.ShowToast("Error", $"Failed to remove accounts: {ex.Message}", ToastType.Error);
        }
    }

    /// <summary>
    /// Deletes every account of one group after a single confirmation. An empty group gets an info
    /// toast with no prompt.
    /// </summary>
    public async Task RemoveAllAccountsFromGroupAsync(AccountGroupViewModel group)
    {
        if (group.Accounts.Count == 0)
        {
            _toastService.ShowToast("Info", "No accounts to remove", ToastType.Info);
            return;
        }

        try
        {
            var confirmationResult = await _toastService.ShowConfirmationToastAsync(
                "Remove All Accounts",
                $"Are you sure you want to remove all {group.Accounts.Count} account(s) from {group.ServerName}?",
                "Remove All",
                "Cancel"
            );

            if (confirmationResult?.Confirmed == true)
            {
                // Copied because group.Accounts shrinks during the loop.
                var accountsToRemove = group.Accounts.ToList();
                var removedCount = 0;

                foreach (var accountItem in accountsToRemove)
                {
                    try
                    {
                        await _accountService.DeleteAccountAsync(accountItem.Account);
                        // Only the item is removed here; whether to drop the group is decided once
                        // after the loop.
                        await Dispatcher.UIThread.InvokeAsync(() => group.Accounts.Remove(accountItem));
                        removedCount++;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"ManageAccountsViewModel: Error removing account {accountItem.Username}: {ex.Message}");
                    }
                }

                // Remove the group if it's empty
                if (group.Accounts.Count == 0)
                {
                    // Reached only when every deletion succeeded; if any failed, the group stays
                    // with the accounts that remain.
                    await Dispatcher.UIThread.InvokeAsync(() => AccountGroups.Remove(group));
                }

                if (removedCount > 0)
                {
                    _toastService.ShowToast("Success", $"Removed {removedCount} account(s)", ToastType.Success);
                }

                // Clear selection if the selected account was removed
                if (SelectedAccount != null && accountsToRemove.Any(a => a == SelectedAccount))
                {
                    SelectedAccount = null;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ManageAccountsViewModel: Error removing all accounts: {ex.Message}");
            _toastService.ShowToast("Error", $"Failed to remove accounts: {ex.Message}", ToastType.Error);
        }
    }

    /// <summary>
    /// Removes one account after confirmation. If the item is found in no group, it is still
    /// deleted through the service and the success toast still appears.
    /// </summary>
    public async Task RemoveAccountAsync(AccountItemViewModel accountItem)
    {
        try
        {
            var confirmationResult = await _toastService.ShowConfirmationToastAsync(
                "Remove Account",
                $"Are you sure you want to remove '{accountItem.Username}'?",
                "Remove",
                "Cancel"
            );

            if (confirmationResult?.Confirmed == true)
            {
                await _accountService.DeleteAccountAsync(accountItem.Account);

                // Find and remove from appropriate group
                foreach (var group in AccountGroups.ToList())
                {
                    if (group.Accounts.Contains(accountItem))
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            group.Accounts.Remove(accountItem);
                            if (group.Accounts.Count == 0)
                            {
                                AccountGroups.Remove(group);
                            }
                        });
                        break;
                    }
                }

                // Clear selection if the selected account was removed
                if (SelectedAccount == accountItem)
                {
                    SelectedAccount = null;
                }

                _toastService.ShowToast("Success", $"'{accountItem.Username}' removed", ToastType.Success);
            }
        }
        catch (Exception ex)
        {
            // A failed deletion lands here before any UI change, so the item stays listed.
            Console.WriteLine($"ManageAccountsViewModel: Error removing account: {ex.Message}");
            _toastService.ShowToast("Error", $"Failed to remove account: {ex.Message}", ToastType.Error);
        }
    }
}
