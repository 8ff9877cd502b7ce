using UnityEngine;

namespace Bradaza.Utils
{
    /// <summary>
    /// MonoBehaviour singleton, the component counterpart of SingletonSimple: Instance finds the
    /// component in the scene, or else makes a GameObject named after T that holds one.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;
        private static object _lock = new object();

        public static T Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (Singleton<T>._lock)
                {
                    if (_instance == null)
                    {
                        _instance = FindObjectOfType<T>();
                        if (_instance == null)
                        {
                            _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                        }
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// True while an instance is alive; it never makes one.
        /// </summary>
        public static bool Exists()
        {
            lock (Singleton<T>._lock)
            {
                return _instance != null;
            }
        }

        /// <summary>
        /// Forgets the instance when it is destroyed, so the next Instance makes a new one.
        /// </summary>
        public virtual void OnDestroy()
        {
            lock (Singleton<T>._lock)
            {
                if (ReferenceEquals(_instance, this))
                    _instance = null;
            }
        }
    }
}
