using System;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a 3DEffect record extracted from CO2_Database.DBC or CO2_Database.3db.
/// Stores raw bytes for lossless round-trip serialization and typed access for known fields.
/// </summary>
public sealed class Dbc3DEffectRecord
{
    /// <summary>Effect name (e.g., "Star337BOUlti").</summary>
    public required string Name { get; init; }

    /// <summary>Effect magnitude.</summary>
    public required short Amount { get; init; }

    /// <summary>Raw record data for lossless round-trip.</summary>
    public required ReadOnlyMemory<byte> RawBytes { get; init; }
}
