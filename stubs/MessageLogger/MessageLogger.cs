// Stand-in for the MessageLogger assembly: both loggers append one timestamped line
// to /usr/share/Torlalor_Inc/InsiteGuidanzService.log (CommonApplicationData under Mono).
using System;
using System.IO;

namespace Torlalor.INSITE.MessageLogger
{
    public enum MessageType
    {
        Error
    }

    public static class MessageLogger
    {
        private static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torlalor_Inc", "InsiteGuidanzService.log");
        private static readonly object LogLock = new object();

        public static void LogMessage(MessageType type, string message)
        {
            AppendLine(type + ": " + message);
        }

        internal static void AppendLine(string message)
        {
            lock (LogLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }
    }
}

namespace Torlalor.INSITE.MessageLogger.ApplicationMessageLogger
{
    public class ActivityLogger
    {
        public void LogCssService(string message)
        {
            MessageLogger.AppendLine(message);
        }
    }
}
