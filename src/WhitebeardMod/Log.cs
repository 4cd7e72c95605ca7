using BepInEx.Logging;

namespace WhitebeardMod
{
    /// <summary>
    /// The plug-in's log, shared by classes that have no logger of their own.
    /// </summary>
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Error(object data)
        {
            logSource.LogError(data);
        }
    }
}
