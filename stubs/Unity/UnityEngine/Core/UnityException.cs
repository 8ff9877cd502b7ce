// Stand-in for the Unity engine API (UnityEngine.UnityException, MissingReferenceException, ...); not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Derives from Exception here, while Unity's derives from SystemException, so catch
    /// (SystemException) misses it.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
