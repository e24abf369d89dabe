/*
 * Immutable records for what a toast dialog returns: login details with save choices, a new or
 * imported client, or a confirmation answer.
 */
namespace TalroRio.Horizon.Domain.Interfaces;

public record LoginToastResult(string Username, string Password, bool SaveUsername, bool SavePassword, string? ServerId = null, string? ServerName = null);

public record ClientCreationToastResult(string ClientName, bool IsImport = false, string? ImportPath = null);

public record ConfirmationToastResult(bool Confirmed);
