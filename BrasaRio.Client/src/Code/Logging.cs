using BrasaRio.Client.Helpers;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;
using System.IO;

namespace BrasaRio.Client.Code
{
    internal static class Logging
    {
        internal static LoggingLevelSwitch Switch { get; private set; }
        internal static Logger CreateLogger()
        {
            Switch = new LoggingLevelSwitch
            {
                MinimumLevel = LogEventLevel.Warning
            };

            // define file path (the logger comes before the container: the data folder needs no
            // context nor hub)
            var fileSystemHelper = new FileSystemHelper(null, null);
            fileSystemHelper.CreateApplicationDataFolder();

            var path = Path.Combine(fileSystemHelper.ApplicationDataFolder, @"Logs\brasario-.log");

            // create logger
            return new LoggerConfiguration()
                .MinimumLevel.ControlledBy(Switch)
                .WriteTo.File(
                    path: path,
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    retainedFileCountLimit: 31,
#if DEBUG
                    restrictedToMinimumLevel: LogEventLevel.Debug,
#endif
                    rollingInterval: RollingInterval.Day,
                    outputTemplate:
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
        }
    }
}
