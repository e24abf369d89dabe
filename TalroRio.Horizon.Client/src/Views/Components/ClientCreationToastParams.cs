/*
 * Immutable values for a client-creation toast: the client name, cancel, success and import flags,
 * and an optional import path.
 */
namespace TalroRio.Horizon.Client.Views.Components;

public record ClientCreationToastParams(
    string ClientName,
    bool Cancel = false,
    bool Success = false,
    bool IsImport = false,
    string? ImportPath = null
);
