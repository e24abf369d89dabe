using System.Globalization;
using System.Text.Json.Serialization;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Infrastructure.DTO;

public class ServerEventsWrapperDto
{
  [JsonPropertyName( "data" )]
  public ServerEventsDataDto? Data { get; set; }
}

public class ServerEventsDataDto
{
  [JsonPropertyName( "collection" )]
  public List<ServerEventsDto>? Collection { get; set; }
}

/// <summary>
/// Days and monthly patterns come as names ("Monday", "ThirdWednesday"), times of day as "HH:mm" UTC; an end time may be left out.
/// </summary>
public class ServerEventsDto
{
  [JsonPropertyName( "server_config_value" )]
  public string? ServerConfigValue { get; set; }

  [JsonPropertyName( "weekly_events" )]
  public List<WeeklyEventDto> WeeklyEvents { get; set; } = [ ];

  [JsonPropertyName( "monthly_events" )]
  public List<MonthlyEventDto> MonthlyEvents { get; set; } = [ ];

  [JsonPropertyName( "single_events" )]
  public List<SingleEvent> SingleEvents { get; set; } = [ ];

  /// <summary>
  /// Day and pattern names are matched ignoring case. An unknown name makes Enum.Parse throw, and
  /// badly formed time text makes TimeOnly.Parse throw, so one bad entry fails the whole mapping.
  /// </summary>
  internal PrimalServerEvents ToDomain() => new()
  {
      ServerConfigValue = ServerConfigValue ?? string.Empty,
      WeeklyEvents = WeeklyEvents.Select( w => new WeeklyEvent
      {
          Name = w.Name,
          Schedule = w.Schedule.Select( s => new WeeklySchedule
          {
              Day = Enum.Parse<DayOfWeek>( s.Day, true ),
              StartTimeUtc = Time( s.StartTimeUtc ),
              EndTimeUtc = Time( s.EndTimeUtc )
          } ).ToList()
      } ).ToList(),
      MonthlyEvents = MonthlyEvents.Select( m => new MonthlyEvent
      {
          Name = m.Name,
          Pattern = Enum.Parse<MonthlyPattern>( m.Pattern, true ),
          StartTimeUtc = Time( m.StartTimeUtc ),
          EndTimeUtc = Time( m.EndTimeUtc )
      } ).ToList(),
      SingleEvents = SingleEvents
  };

  /// <summary>
  /// A missing time reads as default (00:00), which the schedule takes as "no end".
  /// </summary>
  private static TimeOnly Time( string? value )
    => string.IsNullOrEmpty( value ) ? default : TimeOnly.Parse( value, CultureInfo.InvariantCulture );
}

public class WeeklyEventDto
{
  [JsonPropertyName( "name" )]
  public string Name { get; set; } = string.Empty;

  [JsonPropertyName( "schedule" )]
  public List<WeeklyScheduleDto> Schedule { get; set; } = [ ];
}

public class WeeklyScheduleDto
{
  [JsonPropertyName( "day" )]
  public string Day { get; set; } = string.Empty;

  /// <summary>
  /// If the start time is left empty, Time reads it as 00:00, the same value an absent end time
  /// gets.
  /// </summary>
  [JsonPropertyName( "start_time_utc" )]
  public string StartTimeUtc { get; set; } = string.Empty;

  /// <summary>
  /// Null or empty means the event has no end time. Time turns it into default.
  /// </summary>
  [JsonPropertyName( "end_time_utc" )]
  public string? EndTimeUtc { get; set; }
}

public class MonthlyEventDto
{
  [JsonPropertyName( "name" )]
  public string Name { get; set; } = string.Empty;

  [JsonPropertyName( "pattern" )]
  public string Pattern { get; set; } = string.Empty;

  [JsonPropertyName( "start_time_utc" )]
  public string StartTimeUtc { get; set; } = string.Empty;

  [JsonPropertyName( "end_time_utc" )]
  public string? EndTimeUtc { get; set; }
}
