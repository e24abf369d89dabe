/*
 * Writes exceptions to Exceptions.txt in the client folder through a Serilog file logger. Init
 * must run after Settings.ClientPath is set and before LogException is first called.
 */
using System;
using Serilog;
using Serilog.Core;
using Serilog.Sinks.File;

namespace TalroRio.Core
{
    internal class ExceptionManager
    {
        public static Logger Log;

        public static void Init()
        {
            Log = new LoggerConfiguration()
                .WriteTo.File(Settings.ClientPath + "Exceptions.txt")
                .CreateLogger();
        }

        public static void LogException(Exception exception)
        {
            Log.Information(exception + exception.StackTrace);
        }
    }
}
