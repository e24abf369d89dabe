using System;
using System.Collections.Generic;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents an active game session with tracking information.
/// </summary>
public class GameSession
{
    /// <summary>
    /// Unique identifier for this session.
    /// </summary>
    public Guid SessionId { get; init; } = Guid.NewGuid();

    /// <summary>
    /// The client configuration being played.
    /// </summary>
    public PrimalClient Client { get; init; } = null!;

    /// <summary>
    /// Main game process ID.
    /// </summary>
    public int MainProcessId { get; init; }

    /// <summary>
    /// Related processes (e.g., authentication launchers).
    /// </summary>
    public List<int> SiblingProcessIds { get; } = new();

    /// <summary>
    /// Session start time (UTC).
    /// </summary>
    public DateTime StartTime { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// Session end time (null until terminated).
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Total duration of the session.
    /// </summary>
    public TimeSpan Duration => (EndTime ?? DateTime.UtcNow) - StartTime;

    /// <summary>
    /// Whether the session is still active.
    /// </summary>
    public bool IsRunning => EndTime == null;
}
