using System;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Metadata stored with update backups for tracking what was backed up and when.
/// </summary>
public class BackupMetadata
{
    /// <summary>
    /// Version of the client that was backed up.
    /// </summary>
    public string BackupVersion { get; set; } = string.Empty;
    
    /// <summary>
    /// Date when the backup was created.
    /// </summary>
    public DateTime BackupDate { get; set; }
    
    /// <summary>
    /// List of relative file paths that were backed up (relative to ClientPath).
    /// </summary>
    public List<string> BackedUpFiles { get; set; } = new();
    
    /// <summary>
    /// Version that will be applied after this backup is created (optional).
    /// </summary>
    public string TargetVersion { get; set; } = string.Empty;
}
