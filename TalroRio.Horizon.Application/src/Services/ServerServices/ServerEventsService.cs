/*
 * Builds a time-ordered list of upcoming and in-progress server events from schedules fetched by
 * the server client. GetNextEventsAsync goes through GetServerEventsAsync and
 * EnsureCacheLoadedAsync, which reload the whole per-config dictionary when it is missing or past
 * its expiry, so all configs share one fetch and one expiry. Weekly slots are expanded week by
 * week from the current Sunday, monthly patterns month by month from the current month, and single
 * events are used as given. The merged list is sorted by start and cut to the requested count,
 * with all times built in UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalroRio.Horizon.Domain.ClientModels;
using TalroRio.Horizon.Domain.Interfaces;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Application.Services.ServerServices;

/// <summary>
/// Service for fetching and managing server event schedules
/// </summary>
class ServerEventsService : IServerEventsService
{
    private readonly IPrimalServerClient _serverClient;
    private readonly ILoggingService _logger;
    /// <summary>
    /// Maps a config key to its schedules. It is null until the first load attempt and becomes an
    /// empty dictionary if that first load fails.
    /// </summary>
    private Dictionary<string, PrimalServerEvents>? _cachedEvents;
    private DateTime _cacheExpiry = DateTime.MinValue;
    private readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(15);

    public ServerEventsService(
        IPrimalServerClient serverClient,
        ILoggingService logger)
    {
        _serverClient = serverClient;
        _logger = logger;
    }

    /// <inheritdoc/>
    public async Task<PrimalServerEvents?> GetServerEventsAsync(string serverConfig)
    {
        await EnsureCacheLoadedAsync();

        // The key is lowercased before lookup. An unknown config, or an empty cache after a failed
        // load, logs a warning and yields null.
        if (_cachedEvents != null && _cachedEvents.TryGetValue(serverConfig.ToLowerInvariant(), out var events))
        {
            return events;
        }

        _logger.LogWarning("EVENTS", $"No events found for server config: {serverConfig}");
        return null;
    }

    /// <inheritdoc/>
    public async Task<List<ScheduleEvent>> GetNextEventsAsync(string serverConfig, int count = 6)
    {
        var serverEvents = await GetServerEventsAsync(serverConfig);

        // No schedule for the config gives an empty list rather than null.
        if (serverEvents == null)
        {
            return new List<ScheduleEvent>();
        }

        var now = DateTimeOffset.UtcNow;

        // Get the start of the current week (Sunday)
        var currentDate = DateOnly.FromDateTime(now.DateTime);
        // DayOfWeek numbers Sunday as 0, so subtracting it lands on this UTC week's Sunday; on a
        // Wednesday, 3 days are subtracted.
        var startOfWeekUtc = currentDate.AddDays(-(int)now.DayOfWeek);

        // Generate enough weeks to find enough upcoming events
        var weeksToGenerate = Math.Max(4, count / Math.Max(1, serverEvents.WeeklyEvents.Sum(e => e.Schedule.Count)) + 2);

        // weeksToGenerate is count divided by the weekly slots per week, plus two, and never below
        // four: count 6 with 3 slots gives 6 / 3 + 2 = 4, and count 20 with 2 slots gives 12. Zero
        // slots divides by 1.
        var upcomingEvents = new List<ScheduleEvent>();

        // Generate upcoming and active events from weekly schedules
        for (int i = 0; i < weeksToGenerate; i++)
        {
            var week = startOfWeekUtc.AddDays(i * 7);

            foreach (var weeklyEvent in serverEvents.WeeklyEvents)
            {
                foreach (var schedule in weeklyEvent.Schedule)
                {
                    var startTime = GetWeeklyEventTime(week, schedule.Day, schedule.StartTimeUtc);
                    // An EndTimeUtc equal to the default 00:00 is read as no end, so the slot ends
                    // at its start and counts only while upcoming or at that exact instant.
                    var endTime = schedule.EndTimeUtc != default
                        ? GetWeeklyEventTime(week, schedule.Day, schedule.EndTimeUtc)
                        : startTime;

                    // Include events that are currently happening (start <= now <= end)
                    // or events that start in the future
                    var isCurrentlyHappening = now >= startTime && now <= endTime;
                    var isUpcoming = startTime > now;

                    if (isCurrentlyHappening || isUpcoming)
                    {
                        upcomingEvents.Add(new ScheduleEvent
                        {
                            Header = weeklyEvent.Name,
                            StartTime = startTime,
                            EndTime = endTime
                        });
                    }
                }
            }
        }

        // Generate upcoming and active events from monthly schedules
        var monthsToGenerate = Math.Max(3, weeksToGenerate / 4 + 1);
        // monthsToGenerate is the week span divided by four, plus one, and never below three: 4
        // weeks gives 2, which is raised to 3, and 12 weeks gives 4.
        for (int monthOffset = 0; monthOffset < monthsToGenerate; monthOffset++)
        {
            // Only the year and month of this shifted date are used.
            var currentMonth = now.AddMonths(monthOffset);

            foreach (var monthlyEvent in serverEvents.MonthlyEvents)
            {
                var monthlyEventTime = GetMonthlyEventTime(currentMonth, monthlyEvent.Pattern, monthlyEvent.StartTimeUtc);
                var monthlyEndTime = monthlyEvent.EndTimeUtc != default
                    ? GetMonthlyEventTime(currentMonth, monthlyEvent.Pattern, monthlyEvent.EndTimeUtc)
                    : monthlyEventTime;

                // Include events that are currently happening or in the future
                var isCurrentlyHappening = now >= monthlyEventTime && now <= monthlyEndTime;
                var isUpcoming = monthlyEventTime > now;

                if (isCurrentlyHappening || isUpcoming)
                {
                    // Check if this event already exists in the list (from weekly events)
                    var existingEvent = upcomingEvents.FirstOrDefault(e =>
                        e.StartTime.Date == monthlyEventTime.Date && Math.Abs((e.StartTime - monthlyEventTime).TotalMinutes) < 5);

                    // A monthly occurrence replaces the first earlier entry on the same UTC date
                    // that starts within five minutes of it, so one entry shows the monthly name
                    // instead of two entries.
                    if (existingEvent != null)
                    {
                        upcomingEvents.Remove(existingEvent);
                    }

                    upcomingEvents.Add(new ScheduleEvent
                    {
                        Header = monthlyEvent.Name,
                        StartTime = monthlyEventTime,
                        EndTime = monthlyEndTime
                    });
                }
            }
        }

        // Add upcoming and active single events
        foreach (var singleEvent in serverEvents.SingleEvents)
        {
            // A missing End makes the single event instantaneous. After the sort, a count of zero
            // or less returns an empty list.
            var endTime = singleEvent.End ?? singleEvent.Start;

            // Include events that are currently happening or in the future
            var isCurrentlyHappening = now >= singleEvent.Start && now <= endTime;
            var isUpcoming = singleEvent.Start > now;

            if (isCurrentlyHappening || isUpcoming)
            {
                upcomingEvents.Add(new ScheduleEvent
                {
                    Header = singleEvent.Name,
                    StartTime = singleEvent.Start,
                    EndTime = endTime
                });
            }
        }

        // Sort by start time and return the requested count
        return upcomingEvents
            .OrderBy(e => e.StartTime)
            .Take(count)
            .ToList();
    }

    /// <inheritdoc/>
    public void ClearCache()
    {
        // A null dictionary and a MinValue expiry both fail the check in EnsureCacheLoadedAsync,
        // so the next request refetches.
        _cachedEvents = null;
        _cacheExpiry = DateTime.MinValue;
        _logger.LogDebug("EVENTS", "Cache cleared");
    }

    #region Private Methods

    /// <summary>
    /// An empty dictionary within its expiry counts as loaded and is not refetched.
    /// </summary>
    private async Task EnsureCacheLoadedAsync()
    {
        // Check if cache is still valid
        if (_cachedEvents != null && DateTime.UtcNow < _cacheExpiry)
        {
            return;
        }

        await LoadEventsFromApiAsync();
    }

    private async Task LoadEventsFromApiAsync()
    {
        try
        {
            _logger.LogDebug("EVENTS", "Fetching server events");

            // If the client call throws, this assignment is skipped and any earlier cache stays in
            // place.
            _cachedEvents = await _serverClient.GetServerEventsAsync();

            if (_cachedEvents.Count == 0)
            {
                _logger.LogWarning("EVENTS", "No server events returned from API");
                // Set a short cache duration so we retry soon
                _cacheExpiry = DateTime.UtcNow.AddMinutes(1);
                // An empty result is kept as the cache but expires after one minute.
                return;
            }

            // Log loaded events for debugging
            foreach (var (config, events) in _cachedEvents)
            {
                _logger.LogDebug("EVENTS", $"Loaded events for '{config}': " +
                    $"{events.WeeklyEvents.Count} weekly, {events.MonthlyEvents.Count} monthly, {events.SingleEvents.Count} single");
            }

            // A non-empty load is reused for 15 minutes before the next fetch.
            _cacheExpiry = DateTime.UtcNow.Add(_cacheDuration);

            _logger.LogInfo("EVENTS", $"Loaded server events for {_cachedEvents.Count} server(s)");
        }
        catch (Exception ex)
        {
            _logger.LogError("EVENTS", $"Failed to fetch server events: {ex.Message}", ex);
            
            // Ensure cache is at least initialized to empty dictionary to prevent repeated API calls
            if (_cachedEvents == null)
            {
                // With no earlier cache, an empty case-insensitive dictionary is stored, so the
                // cache check treats it as loaded until the one-minute expiry below.
                _cachedEvents = new Dictionary<string, PrimalServerEvents>(StringComparer.OrdinalIgnoreCase);
            }
            
            // Keep old cache if available, just log the error
            // Set a short cache duration so we retry soon
            _cacheExpiry = DateTime.UtcNow.AddMinutes(1);
        }
    }

    /// <summary>
    /// Adds the day's number to the week's Sunday and sets the UTC time, dropping sub-second parts:
    /// Tuesday (2) in a week starting Sunday the 7th gives the 9th.
    /// </summary>
    private static DateTimeOffset GetWeeklyEventTime(DateOnly startOfWeekUtc, DayOfWeek day, TimeOnly timeUtc)
    {
        var dayOffset = (int)day;
        var eventDate = startOfWeekUtc.AddDays(dayOffset);
        return new DateTimeOffset(eventDate.Year, eventDate.Month, eventDate.Day,
            timeUtc.Hour, timeUtc.Minute, timeUtc.Second, TimeSpan.Zero);
    }

    /// <summary>
    /// Splits the pattern into a weekday and an occurrence, picks that day in the reference month
    /// and applies the UTC time.
    /// </summary>
    private static DateTimeOffset GetMonthlyEventTime(DateTimeOffset referenceDateUtc, MonthlyPattern pattern, TimeOnly timeUtc)
    {
        int year = referenceDateUtc.Year;
        int month = referenceDateUtc.Month;

        // Parse the pattern (e.g., "First Sunday", "Last Friday")
        var dayOfWeek = GetDayOfWeekFromPattern(pattern);
        var occurrence = GetOccurrenceFromPattern(pattern);

        DateOnly eventDate;
        // -1 marks a Last pattern, which is counted back from the month's end.
        if (occurrence == -1) // Last occurrence
        {
            eventDate = GetLastOccurrenceOfDay(year, month, dayOfWeek);
        }
        else
        {
            eventDate = GetNthOccurrenceOfDay(year, month, dayOfWeek, occurrence);
        }

        return new DateTimeOffset(eventDate.Year, eventDate.Month, eventDate.Day,
            timeUtc.Hour, timeUtc.Minute, timeUtc.Second, TimeSpan.Zero);
    }

    /// <summary>
    /// Reads the weekday from the end of the enum member's name; a name ending in no weekday falls
    /// back to Sunday.
    /// </summary>
    private static DayOfWeek GetDayOfWeekFromPattern(MonthlyPattern pattern)
    {
        var str = pattern.ToString();
        return str switch
        {
            _ when str.EndsWith("Sunday") => DayOfWeek.Sunday,
            _ when str.EndsWith("Monday") => DayOfWeek.Monday,
            _ when str.EndsWith("Tuesday") => DayOfWeek.Tuesday,
            _ when str.EndsWith("Wednesday") => DayOfWeek.Wednesday,
            _ when str.EndsWith("Thursday") => DayOfWeek.Thursday,
            _ when str.EndsWith("Friday") => DayOfWeek.Friday,
            _ when str.EndsWith("Saturday") => DayOfWeek.Saturday,
            _ => DayOfWeek.Sunday
        };
    }

    /// <summary>
    /// Reads the ordinal from the start of the enum member's name; Last maps to -1 and an unmatched
    /// name falls back to 1.
    /// </summary>
    private static int GetOccurrenceFromPattern(MonthlyPattern pattern)
    {
        var str = pattern.ToString();
        return str switch
        {
            _ when str.StartsWith("First") => 1,
            _ when str.StartsWith("Second") => 2,
            _ when str.StartsWith("Third") => 3,
            _ when str.StartsWith("Fourth") => 4,
            _ when str.StartsWith("Last") => -1,
            _ => 1
        };
    }

    private static DateOnly GetNthOccurrenceOfDay(int year, int month, DayOfWeek targetDay, int occurrence)
    {
        var firstDay = new DateOnly(year, month, 1);
        var firstTargetDay = firstDay;

        // Find first occurrence
        int daysToAdd = ((int)targetDay - (int)firstDay.DayOfWeek + 7) % 7;
        // The +7 keeps the difference non-negative before % 7. A month starting on Wednesday (3)
        // with target Sunday (0) gives (0 - 3 + 7) % 7 = 4, which is the 5th, and occurrence 2
        // adds 7 for the 12th. The first match is at most day 7, so occurrence 4 ends by day 28
        // inside the month.
        firstTargetDay = firstDay.AddDays(daysToAdd);

        // Add weeks for nth occurrence
        return firstTargetDay.AddDays(7 * (occurrence - 1));
    }

    private static DateOnly GetLastOccurrenceOfDay(int year, int month, DayOfWeek targetDay)
    {
        var lastDayOfMonth = new DateOnly(year, month, DateTime.DaysInMonth(year, month));

        // Find last occurrence
        int daysToSubtract = ((int)lastDayOfMonth.DayOfWeek - (int)targetDay + 7) % 7;
        // Steps back from the month's last day: a last day on Thursday (4) with target Friday (5)
        // gives (4 - 5 + 7) % 7 = 6 days back. A last day already on the target subtracts 0.
        return lastDayOfMonth.AddDays(-daysToSubtract);
    }

    #endregion
}
