/*
 * Event schedule for one server config value, split into weekly, monthly and one-off events. Each
 * list starts empty, not null, so callers can iterate over it at once.
 */
using System;
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalServerEvents
{
    public string ServerConfigValue { get; set; } = string.Empty;
    public List<WeeklyEvent> WeeklyEvents { get; set; } = [];
    public List<MonthlyEvent> MonthlyEvents { get; set; } = [];
    public List<SingleEvent> SingleEvents { get; set; } = [];
}

public class WeeklyEvent
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A weekly event may list several day slots.
    /// </summary>
    public List<WeeklySchedule> Schedule { get; set; } = [];
}

public class WeeklySchedule
{
    /// <summary>
    /// Each slot is one weekday with a start and end time of day in UTC.
    /// </summary>
    public DayOfWeek Day { get; set; }
    public TimeOnly StartTimeUtc { get; set; }
    public TimeOnly EndTimeUtc { get; set; }
}

public class MonthlyEvent
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Monthly events recur by a pattern at fixed UTC times of day.
    /// </summary>
    public MonthlyPattern Pattern { get; set; }
    public TimeOnly StartTimeUtc { get; set; }
    public TimeOnly EndTimeUtc { get; set; }
}

public class SingleEvent
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// One-off events carry their own offset, and End may be null.
    /// </summary>
    public DateTimeOffset Start { get; set; }
    public DateTimeOffset? End { get; set; }
}
