// Stand-in for the Dalnolin.Log library (not served): the app's log, written by Serilog to a daily file
// under the local application data folder; an exception is logged with its stack.
using Serilog;
using System;
using System.IO;

namespace Dalnolin.Log
{
    public static class Logger
    {
        private static readonly ILogger Log = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalnolin", "Logs", "installer-.log"),
                rollingInterval: RollingInterval.Day)
            .CreateLogger();

        public static void Information(string message, params object[] args)
        {
            Log.Information(message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Log.Error(message, args);
        }

        public static void Error(string message, Exception exception)
        {
            Log.Error(exception, message);
        }
    }
}
