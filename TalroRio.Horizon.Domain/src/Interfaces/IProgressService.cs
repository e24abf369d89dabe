/*
 * Pushes progress reports to an observable stream and clears the progress on request.
 */
using TalroRio.Horizon.Domain.ClientModels;

namespace TalroRio.Horizon.Domain.Interfaces;

public interface IProgressService
{
    IObservable<ProgressInfo> ProgressUpdates { get; }
    void ReportProgress(ProgressInfo progressInfo);
    void ClearProgress();
}
