namespace TalroRio.Horizon.Domain.ClientModels;

/// <summary>
/// Represents a single schedule event parsed from the announcement feed.
/// </summary>
public class ScheduleEvent
{
    /// <summary>
    /// Start time in UTC from the RSS pubDate element.
    /// </summary>
    public DateTimeOffset StartTime { get; set; }

    /// <summary>
    /// End time in UTC. For ongoing events, set to year 9999 by the provider.
    /// </summary>
    public DateTimeOffset EndTime { get; set; }

    /// <summary>
    /// Local start time (converted from UTC).
    /// </summary>
    public DateTimeOffset LocalStartTime => StartTime.ToLocalTime();

    /// <summary>
    /// Local end time (converted from UTC).
    /// </summary>
    public DateTimeOffset LocalEndTime => EndTime.ToLocalTime();

    /// <summary>
    /// Formatted local time string (e.g., "Thu, Oct 10 12:00 AM").
    /// </summary>
    public string FormattedLocalTime => LocalStartTime.ToString("ddd, MMM dd h:mm tt");

    /// <summary>
    /// Formatted local time range as "start - end" for display.
    /// If same day: "Thu, Oct 10 12:00 AM - 3:00 AM"
    /// If different days: "Thu, Oct 10 11:00 PM - Fri, Oct 11 2:00 AM"
    /// </summary>
    public string FormattedTimeRange
    {
        // Compares local times, so the same UTC event can fall on one day or two depending on the
        // machine's time zone.
        get
        {
            var localStart = LocalStartTime;
            var localEnd = LocalEndTime;

            // An instant event with equal start and end shows one timestamp instead of a range.
            if (localStart == localEnd)
            {
                return localStart.ToString("ddd, MMM dd h:mm tt");
            }

            // Same local calendar day: the date prints once and the end shows only its time, e.g.
            // "Thu, Oct 10 12:00 AM - 3:00 AM".
            if (localStart.Date == localEnd.Date)
            {
                return $"{localStart:ddd, MMM dd} {localStart:h:mm tt} - {localEnd:h:mm tt}";
            }

            // Different days print both full dates; a year 9999 end for an ongoing event also
            // lands here.
            return $"{localStart:ddd, MMM dd h:mm tt} - {localEnd:ddd, MMM dd h:mm tt}";
        }
    }

    /// <summary>
    /// Whether this event is currently active (started and not yet expired).
    /// </summary>
    public bool IsActive(DateTimeOffset nowUtc)
    {
        // Both bounds are inclusive, so the event counts as active at exactly its start and at
        // exactly its end.
        return nowUtc >= StartTime && nowUtc <= EndTime;
    }
    
    /// <summary>
    /// Dispatch time from server notice
    /// </summary>
    public DateTimeOffset Timestamp
    {
        // Timestamp is an alias of StartTime; setting either one changes both.
        get => StartTime;
        set => StartTime = value;
    }

    /// <summary>
    /// Header (title) of the announcement.
    /// </summary>
    public string Header { get; set; } = string.Empty;
}
