// Stand-in for the host program's logger: the host is not in this repository.
using System;

namespace MT.Framework.LogManager
{
    public enum LogLevel
    {
        DEBUG,
        ERROR,
        FATAL
    }

    public static class MTLogger
    {
        public static void WriteLog(string message, LogLevel level)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message);
        }

        public static void WriteLog(string message, Exception exception, LogLevel level)
        {
            WriteLog(message + " " + exception, level);
        }
    }
}
