/*
 * Immutable record carrying a user name, password, two save flags and a cancel flag.
 */
namespace TalroRio.Horizon.Client.Views.Components;

/// <summary>
/// Omitted flags default to false, so saving and cancelling happen only when set.
/// </summary>
public record LoginToastParams(string UserName, string Password, bool SaveUsername = false, bool SavePassword = false, bool Cancel = false);
