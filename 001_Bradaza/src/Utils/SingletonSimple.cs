/*
 * Holds one lazily created T per closed generic type, built on first Instance access; Exists
 * reports whether it exists yet without creating it.
 */
using System;

namespace Bradaza.Utils
{
    // An example singleton simple class you can base your singleton implementations off
    internal class SingletonSimple<T>
    {
        private static T _instance;
        private static object _lock = new object();

        public static T Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (SingletonSimple<T>._lock)
                {
                    // Rechecked under the lock so threads that both missed the fast path create
                    // only one instance.
                    if (_instance == null)
                    {
                        // Throws if T has no public parameterless constructor.
                        _instance = (T)Activator.CreateInstance(typeof(T));
                    }

                    return _instance;
                }
            }
        }

        public static bool Exists()
        {
            lock (SingletonSimple<T>._lock)
            {
                return _instance != null;
            }
        }
    }
}
