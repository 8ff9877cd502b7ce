using UnityEngine;
using Bradaza.Utils;

namespace Bradaza.Unity
{
    /// <summary>
    /// The app's hold on the core's caches.
    /// </summary>
    public static class BradazaCache
    {
        /// <summary>
        /// Drops every record of the core's reference pool, then lets Unity unload the assets that
        /// nothing uses any more.
        /// </summary>
        public static void ClearReferences()
        {
            ReferencePool.Clear();
            Resources.UnloadUnusedAssets();
        }
    }
}
