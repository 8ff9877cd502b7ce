using System.Threading;
using Bradaza.Asset;
using Bradaza.Core;
using Bradaza.Utils;
using UnityEngine;

namespace Bradaza
{
    /// <summary>
    /// The core's start and stop. The app's scene holds one; its Awake, on the main thread,
    /// initialises the native library, starts the job queue (side threads and the main-thread
    /// coroutine on this component), the main-thread dispatcher and the interop threads. Each frame
    /// it sends finished textures to the GPU and steps the editor-mode coroutines. On quit or
    /// destroy it stops them again and shuts the native library down.
    /// </summary>
    public class BradazaManager : MonoBehaviour
    {
        private static BradazaManager _instance = null;
        private static int _mainThreadId = -1;
        private static volatile bool _isQuitting = false;

        /// <summary>
        /// Set from the start of shutdown; the interop threads leave their loops when they see it.
        /// </summary>
        public static bool IsQuitting
        {
            get { return _isQuitting; }
        }

        /// <summary>
        /// True on the thread that ran the manager's Awake. False everywhere before that.
        /// </summary>
        public static bool OnMainThread()
        {
            return Thread.CurrentThread.ManagedThreadId == _mainThreadId;
        }

        public static bool IsNativeInitialized()
        {
            return UnityWrapper.IsInitialized();
        }

        /// <summary>
        /// A started manager, the native library initialised, and not quitting.
        /// </summary>
        public static bool IsReady()
        {
            return _instance != null && IsNativeInitialized() && !_isQuitting;
        }

        private void Awake()
        {
            // A second manager in the scene leaves the running one alone.
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning("A BradazaManager is already running, ignoring this one");
                return;
            }
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            _isQuitting = false;
            AssetUtility.ForgetActiveRefresh(); // one asked for while no core ran can't finish either

            UnityWrapper.Initialize();
            _instance = this;

            // The dispatcher pumps its queue in its own Update; asking for it creates it here, on
            // the main thread.
            var dispatcher = Singleton<TALSALIODispatcher>.Instance;
            MainQueue.Instance.fallbackMainThreadContext = this;
            MainQueue.Instance.Start();
            // IsReady must be true before this, or the new threads leave their loops at once.
            SingletonSimple<InterOpQueueManager>.Instance.Restart();
        }

        private void Update()
        {
            if (_instance != this)
            {
                return;
            }
            TextureManager.OnTick(this, Time.deltaTime);
            MainQueue.Instance.AdvanceCoroutines();
        }

        private void OnApplicationQuit()
        {
            Shutdown();
        }

        private void OnDestroy()
        {
            Shutdown();
        }

        /// <summary>
        /// Runs once per started manager: the interop threads first (they call into the native
        /// library), then the job queue, then the native library.
        /// </summary>
        private void Shutdown()
        {
            if (_instance != this)
            {
                return;
            }
            _isQuitting = true;
            InterOpQueueManager.ShutdownLocalThreads();
            MainQueue.Instance.StopAndClear();
            // A refresh still in flight was cleared with the queue and never completes; a later start must not wait on it.
            AssetUtility.ForgetActiveRefresh();
            UnityWrapper.Shutdown();
            _instance = null;
        }
    }
}
