using System;
using Serilog;
using Serilog.Core;
using Serilog.Sinks.File;

namespace TalroRio.Core
{
    internal class ExceptionManager
    {
        public static Logger Factory;

        public static void Init()
        {
            Factory = new LoggerConfiguration()
                .WriteTo.File(Settings.ClientPath + "Exceptions.txt")
                .CreateLogger();
        }

        public static void LogException(Exception p)
        {
            Factory.Information(p + p.StackTrace);
        }
    }
}
