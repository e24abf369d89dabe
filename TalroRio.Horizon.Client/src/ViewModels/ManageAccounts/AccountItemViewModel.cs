using TalroRio.Horizon.Domain.ServerModels;
using ReactiveUI;
using System.Windows.Input;

namespace TalroRio.Horizon.Client.ViewModels.ManageAccounts;

/// <summary>
/// ViewModel for an individual account item in the list.
/// </summary>
public class AccountItemViewModel : ViewModelBase
{
    private readonly PrimalAccount _account;
    private readonly ManageAccountsViewModel _parentViewModel;
    /// <summary>
    /// IsSelected drives the details pane; IsChecked is a separate flag for bulk removal, so an
    /// item can be one without the other.
    /// </summary>
    private bool _isSelected;
    private bool _isChecked;

    /// <summary>
    /// Gets the underlying PrimalAccount.
    /// </summary>
    public PrimalAccount Account => _account;

    /// <summary>
    /// Gets the username.
    /// </summary>
    public string Username => _account.Username;

    /// <summary>
    /// Gets the server name.
    /// </summary>
    public string ServerName => _account.ServerName;

    /// <summary>
    /// Gets the server ID.
    /// </summary>
    public string ServerId => _account.ServerId;

    /// <summary>
    /// Gets whether the account has a saved password.
    /// </summary>
    public bool HasPassword => _account.HasPassword;

    /// <summary>
    /// Gets or sets whether this item is selected (for details display).
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    /// <summary>
    /// Gets or sets whether this item is checked (for bulk operations).
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _isChecked, value);
            // This runs even when the value is unchanged, and after the change notification, so
            // the parent's count always reads the new value.
            _parentViewModel.UpdateCheckedCount();
        }
    }

    /// <summary>
    /// Gets the command to remove this account.
    /// </summary>
    public ICommand RemoveAccountCommand { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountItemViewModel"/> class.
    /// </summary>
    public AccountItemViewModel(PrimalAccount account, ManageAccountsViewModel parentViewModel)
    {
        _account = account;
        _parentViewModel = parentViewModel;
        // The item passes itself so the parent can find and drop this view model along with its
        // account.
        RemoveAccountCommand = ReactiveCommand.CreateFromTask(() => _parentViewModel.RemoveAccountAsync(this));
    }
}
