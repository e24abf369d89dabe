using System;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Result of a completed game session for logging.
/// </summary>
public record GameSessionResult(
    Guid SessionId,
    string ClientName,
    DateTime StartTime,
    DateTime EndTime,
    TimeSpan Duration
);
