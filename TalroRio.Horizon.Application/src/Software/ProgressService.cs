/*
 * Publishes progress to subscribers through a ProgressObservable that this service creates and
 * owns, exposed as ProgressUpdates. Reporting and clearing both push a ProgressInfo into it, and
 * any exception raised while notifying is logged instead of reaching the caller.
 */
using System;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Application.Software;

public class ProgressService : IProgressService
{
    private readonly ProgressObservable _progressObservable;
    private readonly ILoggingService _logger;

    public IObservable<ProgressInfo> ProgressUpdates => _progressObservable;

    public ProgressService(ILoggingService logger)
    {
        _progressObservable = new ProgressObservable();
        _logger = logger;
        _logger.LogDebug("PS", "Progress service initialized");
    }

    public void ReportProgress(ProgressInfo progressInfo)
    {
        try
        {
            _progressObservable.NotifyProgress(progressInfo);
        }
        catch (Exception ex)
        {
            _logger.LogError("PS", "Failed to report progress", ex);
        }
    }

    public void ClearProgress()
    {
        try
        {
            _logger.LogDebug("PS", "Clearing progress");
            // Clearing is an ordinary notification: subscribers receive a ProgressInfo with text
            // "Idle" and value 0, not a separate reset signal.
            var clearProgress = new ProgressInfo("Idle", 0);
            _progressObservable.NotifyProgress(clearProgress);
        }
        catch (Exception ex)
        {
            _logger.LogError("PS", "Failed to clear progress", ex);
        }
    }
}
