/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;

namespace TalroRio.Horizon.Client.Views.Account;

public partial class AccountView : UserControl
{
    /// <summary>
    /// Builds the controls declared in the paired markup file.
    /// </summary>
    public AccountView() => InitializeComponent();
}
