/*
 * Immutable value holding a confirmation toast's texts and outcome.
 */
namespace TalroRio.Horizon.Client.Views.Components;

#nullable disable
/// <summary>
/// Both flags default to false unless given.
/// </summary>
public record ConfirmationToastParams (string Title, string Message, string ConfirmText, string CancelText, bool Confirmed = false, bool Cancel = false);
#nullable enable
