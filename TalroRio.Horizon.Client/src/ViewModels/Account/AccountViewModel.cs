/*
 * Shows the saved accounts for the selected server and lets the user pick, remove or register one.
 * The selected account lives in the shared state service, not here, so both selection properties
 * read and write it and raise each other's notifications. Construction, a server change or an
 * account-list change each start LoadAccountsAsync. It fetches, then replaces the collection and
 * repairs the selection on the UI thread. Unsubscribing from the three events is registered in
 * Disposables.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.Interfaces.Launcher;
using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.Account;

public class AccountViewModel : ViewModelBase
{
    private readonly IAccountService _accountService;
    private readonly IStateService _stateService;
    private readonly IRegistrationService _registrationService;
    private readonly IToastService _toastService;

    /// <summary>
    /// Entry offered as the "no account" choice. Its marker ServerId lets the
    /// SelectedAccountDisplay setter recognise it even when a different instance comes back from
    /// the view.
    /// </summary>
    private static readonly PrimalAccount NoneAccount = new()
    {
        Username = "",
        ServerId = "__none__"
    };

    private ObservableCollection<PrimalAccount> _accounts = [];
    public ObservableCollection<PrimalAccount> Accounts
    {
        get => _accounts;
        set
        {
            // HasAccounts and AccountsWithNone are derived from this collection, so replacing the
            // collection must notify them too; adding to or removing from the same collection does
            // not.
            this.RaiseAndSetIfChanged(ref _accounts, value);
            this.RaisePropertyChanged(nameof(HasAccounts));
            this.RaisePropertyChanged(nameof(AccountsWithNone));
        }
    }

    /// <summary>
    /// Builds a new collection on every read: NoneAccount first, then each account, so two accounts
    /// give three entries. With no accounts it is empty, not a placeholder alone.
    /// </summary>
    public ObservableCollection<PrimalAccount> AccountsWithNone
    {
        get
        {
            var collection = new ObservableCollection<PrimalAccount>();
            if (_accounts.Count > 0)
            {
                collection.Add(NoneAccount);
                foreach (var account in _accounts)
                {
                    collection.Add(account);
                }
            }
            return collection;
        }
    }

    public bool HasAccounts => Accounts.Count > 0;

    public PrimalAccount? SelectedAccountDisplay
    {
        // Never returns null, so the selector shows the placeholder when nothing is selected.
        get => _stateService.SelectedAccount ?? NoneAccount;
        set
        {
            // The placeholder, matched by reference or by its marker id, is stored as null in
            // shared state.
            var account = value == NoneAccount || value?.ServerId == "__none__" ? null : value;
            _stateService.SelectedAccount = account;
            this.RaisePropertyChanged(nameof(SelectedAccountDisplay));
            this.RaisePropertyChanged(nameof(SelectedAccount));
        }
    }

    public PrimalAccount? SelectedAccount
    {
        get => _stateService.SelectedAccount;
        set
        {
            _stateService.SelectedAccount = value;
            this.RaisePropertyChanged(nameof(SelectedAccount));
            this.RaisePropertyChanged(nameof(SelectedAccountDisplay));
        }
    }

    /// <summary>
    /// Empty when no server is selected or it has no name, which makes LoadAccountsAsync fetch
    /// accounts across all servers.
    /// </summary>
    private string CurrentServerId => _stateService.SelectedServer?.ServerName ?? string.Empty;

    public ICommand OpenRegistrationCommand { get; }
    public ReactiveCommand<Unit, Unit> RemoveSelectedAccountCommand { get; }

    public AccountViewModel(IAccountService accountService, IStateService stateService, IRegistrationService registrationService, IToastService toastService)
    {
        _accountService = accountService;
        _stateService = stateService;
        _registrationService = registrationService;
        _toastService = toastService;

        OpenRegistrationCommand = ReactiveCommand.Create(OpenRegistration);

        // Enabled only while an account is selected, driven by the SelectedAccount change
        // notification.
        RemoveSelectedAccountCommand = ReactiveCommand.CreateFromTask(
            RemoveSelectedAccountAsync,
            this.WhenAnyValue(x => x.SelectedAccount).Select(account => account != null));

        _stateService.ServerChanged += OnServerChanged;
        _stateService.AccountChanged += OnAccountChanged;
        _accountService.AccountsChanged += OnAccountsChanged;

        Disposables.Add(System.Reactive.Disposables.Disposable.Create(() =>
        {
            _stateService.ServerChanged -= OnServerChanged;
            _stateService.AccountChanged -= OnAccountChanged;
            _accountService.AccountsChanged -= OnAccountsChanged;
        }));

        // The initial load is started without awaiting, so the constructor returns before any
        // accounts are available.
        _ = Task.Run(async () =>
        {
            try
            {
                await LoadAccountsAsync();
            }
            catch { }
        });
    }

    private void OpenRegistration()
    {
        _registrationService.ShowRegistrationWindow();
    }

    private void OnServerChanged(PrimalServer server)
    {
        // Not awaited; LoadAccountsAsync catches its own exceptions.
        _ = LoadAccountsAsync();
    }

    private void OnAccountsChanged()
    {
        _ = LoadAccountsAsync();
    }

    private void OnAccountChanged(PrimalAccount? account)
    {
        // If state holds an account object that is not in the list, such as another instance for
        // the same user, it is swapped for the listed instance whose username matches ignoring
        // case. The selector can then find the account by reference.
        if (account != null && Accounts.Count > 0 && !Accounts.Contains(account))
        {
            var cached = Accounts.FirstOrDefault(a => string.Equals(a.Username, account.Username, StringComparison.OrdinalIgnoreCase));
            if (cached != null)
            {
                _stateService.SelectedAccount = cached;
            }
        }
        this.RaisePropertyChanged(nameof(SelectedAccount));
        this.RaisePropertyChanged(nameof(SelectedAccountDisplay));
    }

    public async Task LoadAccountsAsync()
    {
        try
        {
            var serverId = CurrentServerId;
            // Queries all accounts when there is no server id, otherwise only those for that
            // server.
            var accountsList = string.IsNullOrEmpty(serverId)
                ? await _accountService.GetAccountsAsync()
                : await _accountService.GetAccountsForServerAsync(serverId);

            // Replacing the collection and changing the selection affect bound properties, so this
            // runs on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Accounts = new ObservableCollection<PrimalAccount>(accountsList);

                // The selection is repaired only when something was selected. The same username
                // and server (server compared ignoring case) keeps the fresh instance, otherwise
                // the first account is chosen, or null when the list is empty.
                if (SelectedAccount != null)
                {
                    var matchingAccount = accountsList.FirstOrDefault(a =>
                        a.Username == SelectedAccount.Username &&
                        string.Equals(a.ServerId, SelectedAccount.ServerId, StringComparison.OrdinalIgnoreCase));

                    if (matchingAccount != null)
                    {
                        SelectedAccount = matchingAccount;
                    }
                    else if (accountsList.Count > 0)
                    {
                        SelectedAccount = accountsList[0];
                    }
                    else
                    {
                        SelectedAccount = null;
                    }
                }

                this.RaisePropertyChanged(nameof(HasAccounts));
                this.RaisePropertyChanged(nameof(AccountsWithNone));
                // Raised even when the selection did not change, because the display falls back to
                // the placeholder based on the new state.
                this.RaisePropertyChanged(nameof(SelectedAccountDisplay));
            });
        }
        catch { }
    }

    public void RefreshAccounts()
    {
        _ = LoadAccountsAsync();
    }

    private async Task RemoveSelectedAccountAsync()
    {
        if (SelectedAccount == null)
            return;

        try
        {
            var result = await _toastService.ShowConfirmationToastAsync(
                "Remove Account",
                $"Are you sure you want to remove '{SelectedAccount.Username}'?",
                "Remove",
                "Cancel");

            // A null result or a cancel leaves the account untouched.
            if (result?.Confirmed == true)
            {
                await _accountService.DeleteAccountAsync(SelectedAccount);
                _toastService.ShowToast("Success", $"'{SelectedAccount.Username}' removed", ToastType.Success);
            }
        }
        catch (Exception ex)
        {
            // Failures in the confirmation or in the deletion are both logged and reported to the
            // user as an error toast.
            Console.WriteLine($"AccountViewModel: Error removing account: {ex.Message}");
            _toastService.ShowToast("Error", $"Failed to remove account: {ex.Message}", ToastType.Error);
        }
    }
}
