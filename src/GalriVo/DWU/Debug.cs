/*
 * Passes the game's log messages and warnings unchanged to UnityEngine.Debug; code in this
 * namespace that calls Debug gets these methods.
 */
namespace GalriVo.DWU
{
    /// <summary>
    /// The game's log, over UnityEngine.Debug.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            // Fully qualified, because inside this namespace the bare name Debug means this class
            // and the call would call itself forever.
            UnityEngine.Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }
    }
}
