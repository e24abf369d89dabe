/*
 * Holds one process-wide Stopwatch, which is null until some caller assigns it.
 */
using System.Diagnostics;

namespace TalroRio.Horizon.Client.Helpers;

public static class StartupTimings
{
    public static Stopwatch? ProcessStart { get; set; }
}
