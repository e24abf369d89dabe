using System;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Root configuration class for the game executables filter list.
/// </summary>
public class GameExecutablesConfig
{
    /// <summary>
    /// Version and LastUpdated are null when absent from the source; KnownExecutables is never null
    /// by default.
    /// </summary>
    public string? Version { get; set; }
    public DateTime? LastUpdated { get; set; }
    public List<string> KnownExecutables { get; set; } = new();
}
