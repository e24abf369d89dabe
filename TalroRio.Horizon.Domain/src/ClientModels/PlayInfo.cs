namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Progress snapshot; PercentComplete is a float, the byte counts are optional, and Status defaults
/// to Idle when not given.
/// </summary>
public record ProgressInfo(
    string Operation,
    float PercentComplete,
    string? CurrentFile = null,
    long? BytesDownloaded = null,
    long? TotalBytes = null,
    OperationStatus Status = OperationStatus.Idle,
    /// <summary>
    /// Optional tag to identify which operation this progress belongs to.
    /// Used to correlate concurrent progress updates.
    /// </summary>
    string? Tag = null);

/// <summary>
/// Status of a download/update operation.
/// </summary>
public enum OperationStatus
{
    Idle,
    Downloading,
    Extracting,
    Installing,
    Patching,
    Complete,
    Error
}
