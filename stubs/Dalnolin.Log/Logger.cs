// Stand-in for the Dalnolin.Log library (not served): the app's log, written by Serilog to a daily file
// under the local application data folder; an exception is logged with its stack, other arguments after the message.
using Serilog;
using System;
using System.IO;
using System.Linq;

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
            Log.Information(Template(message, args), args);
        }

        public static void Error(string message, params object[] args)
        {
            Log.Error(Template(message, args), args);
        }

        public static void Error(string message, Exception exception)
        {
            Log.Error(exception, message);
        }

        /// <summary>A message without placeholders gets one for each argument, so that no argument is lost</summary>
        private static string Template(string message, object[] args)
        {
            return message.Contains("{") ? message : message + string.Concat(args.Select((arg, index) => " {" + index + "}"));
        }
    }
}
