using System;

namespace TalroRio.Horizon.Client.Views.Account;

/// <summary>
/// Event args for registration events
/// </summary>
public class RegistrationCredentials : EventArgs
{
    /// <summary>
    /// Properties stay unset until assigned; nothing here guards against null or empty values.
    /// </summary>
    public string Username { get; set; }
    public string Password { get; set; }
    public string ServerId { get; set; }
    public string ServerName { get; set; }
}
