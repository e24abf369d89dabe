/*
 * ReleaseNoteItem is one expandable release-note entry, and AboutViewModel fills a collection of
 * them from the news service's launcher news. Loading starts in the constructor without being
 * awaited, so the list fills in later while IsLoading brackets the fetch. Errors are written to
 * the console, and any items added before the failure stay in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.Interfaces;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels.About;

public class ReleaseNoteItem : ReactiveObject
{
    private bool _isExpanded;

    public required string Title { get; init; }
    public required string Body { get; init; }
    public required DateTime Date { get; init; }
    public string? Author { get; init; }

    /// <summary>
    /// Zero-padded year-month-day, whatever the time of day in Date.
    /// </summary>
    public string FormattedDate => Date.ToString("yyyy-MM-dd");

    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>
    /// False for empty or whitespace-only bodies, which the loader produces when a news item has no
    /// body.
    /// </summary>
    public bool HasBody => !string.IsNullOrWhiteSpace(Body);

    public ReactiveCommand<Unit, Unit> ToggleExpandedCommand { get; }

    public ReleaseNoteItem()
    {
        ToggleExpandedCommand = ReactiveCommand.Create(() => { IsExpanded = !IsExpanded; });
    }
}

public class AboutViewModel : ReactiveObject
{
    private readonly INewsService _newsService;
    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    /// <summary>
    /// Computed rather than stored, so bindings only see it change when HasReleaseNotes is raised
    /// explicitly after loading.
    /// </summary>
    public bool HasReleaseNotes => ReleaseNotes.Count > 0;

    public ObservableCollection<ReleaseNoteItem> ReleaseNotes { get; } = [];

    public AboutViewModel(INewsService newsService)
    {
        _newsService = newsService;
        // Fire-and-forget: the constructor returns before the fetch finishes, and the task's
        // outcome is never observed here.
        LoadReleaseNotesAsync();
    }

    private async Task LoadReleaseNotesAsync()
    {
        IsLoading = true;
        try
        {
            var launcherNews = await _newsService.GetLauncherNewsAsync();
            foreach (var item in launcherNews)
            {
                // Missing titles fall back to "Untitled" and missing bodies to an empty string, so
                // the required properties are never null.
                ReleaseNotes.Add(new ReleaseNoteItem
                {
                    Title = item.Title ?? "Untitled",
                    Body = item.Body ?? "",
                    Date = item.Date,
                    Author = item.Author
                });
            }
            // Needed because adding items to the collection does not notify the computed
            // HasReleaseNotes.
            this.RaisePropertyChanged(nameof(HasReleaseNotes));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"AboutViewModel: Error loading release notes: {ex.Message}");
        }
        finally
        {
            // Runs on success and on failure, so the loading indicator never stays on.
            IsLoading = false;
        }
    }
}
