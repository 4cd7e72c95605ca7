// Stand-in of BepInEx's logging (not its code), written from the callers: a named log source whose
// messages go to the console and into one list that the host can read.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { Error = 2, Warning = 4 }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public LogEventArgs(object data, LogLevel level, ManualLogSource source) { Data = data; Level = level; Source = source; }
        public override string ToString() => "[" + Level + ":" + Source.SourceName + "] " + Data;
    }

    public static class Logger
    {
        /// <summary>Every message logged by any source, oldest first.</summary>
        public static readonly List<LogEventArgs> messages = new List<LogEventArgs>();
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            LogEventArgs entry = new LogEventArgs(data, level, this);
            Logger.messages.Add(entry);
            Console.WriteLine(entry);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
    }
}
