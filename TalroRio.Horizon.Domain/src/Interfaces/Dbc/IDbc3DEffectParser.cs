using System.Collections.Generic;
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Domain.Interfaces.Dbc;

/// <summary>
/// Interface for parsing 3DEffect.dbc file (effect definitions).
/// </summary>
public interface IDbc3DEffectParser
{
    /// <summary>
    /// Parses a 3DEffect.dbc file and returns records with effect definitions.
    /// </summary>
    /// <param name="filePath">Path to the 3DEffect.dbc file.</param>
    /// <returns>Read-only list of parsed effect records.</returns>
    IReadOnlyList<Dbc3DEffectRecord> ParseFile(string filePath);

    /// <summary>
    /// Parses 3DEffect.dbc data from a byte array.
    /// </summary>
    /// <param name="data">Raw DBC file data as byte array.</param>
    /// <returns>Read-only list of parsed effect records.</returns>
    IReadOnlyList<Dbc3DEffectRecord> Parse(byte[] data);

    /// <summary>
    /// Writes a list of Dbc3DEffectRecords to a 3DEffect.dbc file.
    /// </summary>
    /// <param name="filePath">Target file path for the DBC file.</param>
    /// <param name="records">List of Dbc3DEffectRecord objects to write.</param>
    void WriteFile(string filePath, IReadOnlyList<Dbc3DEffectRecord> records);
    
    /// <summary>
    /// Serializes a list of Dbc3DEffectRecords to DBC byte array without packing.
    /// </summary>
    /// <param name="records">List of Dbc3DEffectRecord objects to serialize.</param>
    /// <returns>DBC file data as byte array (not packed).</returns>
    byte[] Serialize(IReadOnlyList<Dbc3DEffectRecord> records);
}
