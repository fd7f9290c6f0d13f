// Stand-in for UnityEngine.Debug (Unity engine): the log goes to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);

        /// <summary>Raised for every line logged (tests read the log through it).</summary>
        public static event Action<string> Logged;

        static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            lock (gate) Console.WriteLine(line);
            Logged?.Invoke(line);
        }
    }
}
