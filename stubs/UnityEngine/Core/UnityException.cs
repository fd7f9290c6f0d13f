// Stand-in for UnityEngine.UnityException (Unity engine): what the engine throws, e.g. on reading an unreadable texture's pixels.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
