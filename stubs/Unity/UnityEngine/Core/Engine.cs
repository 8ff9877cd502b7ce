// Stand-in for the Unity engine's player loop (no Unity counterpart: the hook the host and tests drive).
// Engine.Tick() runs one frame: Time advances by FrameTime, pending Awake/OnEnable, Start, FixedUpdate,
// Update, Invoke timers, coroutines, OnUpdate (plug-in tweens), LateUpdate, end-of-frame coroutines,
// deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        internal enum Phase { Immediate, Update, EndOfFrame }
        internal static readonly object s_RunNow = new object();

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingActivate = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_DeferredDestroy = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly Queue<Action> s_MainThreadQueue = new Queue<Action>();
        static readonly object s_Lock = new object();
        static string s_DataRoot;
        static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        static bool s_InFrame;

        sealed class InvokeEntry
        {
            public MonoBehaviour target; public string method; public float time; public float repeat;
        }

        // ---------------- public hook API ----------------

        /// <summary>Seconds per frame (deterministic). Default 1/30 s.</summary>
        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Optional real sleep per frame in milliseconds (lets worker threads progress); default 0.</summary>
        public static int SleepPerFrameMs { get; set; }

        /// <summary>Raised once per frame after Update and coroutines, before LateUpdate (tween engines hook here).</summary>
        public static event Action OnUpdate;

        /// <summary>Raised by Reset() after all objects were destroyed (plug-ins clear their state here).</summary>
        public static event Action OnReset;

        /// <summary>While true, AddComponent/new GameObject queue Awake/OnEnable until EndScene() or the next Tick (lets a host wire fields first, like a scene load).</summary>
        public static bool LoadingScene { get; private set; }

        /// <summary>When true, an exception thrown by a message, coroutine or Invoke is rethrown from Tick instead of only logged.</summary>
        public static bool ThrowOnException { get; set; }

        /// <summary>Exceptions caught by the loop since the last Reset (also logged via Debug.LogException).</summary>
        public static readonly List<Exception> CaughtExceptions = new List<Exception>();

        /// <summary>When false, Debug.* does not write to the console (Application.logMessageReceived still fires).</summary>
        public static bool LogToConsole { get; set; } = true;

        /// <summary>The platform Application.platform reports.</summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>Root folder of the application's data: persistent/, StreamingAssets/, data/, cache/, Resources/, PlayerPrefs.</summary>
        public static string DataRoot
        {
            get
            {
                if (s_DataRoot == null)
                    s_DataRoot = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATAROOT") ?? Path.Combine(AppContext.BaseDirectory, "UnityData");
                return s_DataRoot;
            }
            set { s_DataRoot = value; PlayerPrefs.Reload(); }
        }

        internal static string SubFolder(string name)
        {
            string p = Path.Combine(DataRoot, name);
            try { Directory.CreateDirectory(p); } catch (IOException) { }
            return p;
        }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == s_MainThreadId;

        /// <summary>Queues an action to run on the main thread at the start of the next frame.</summary>
        public static void RunOnMainThread(Action a)
        {
            lock (s_MainThreadQueue) s_MainThreadQueue.Enqueue(a);
        }

        public static void BeginScene() { LoadingScene = true; }

        public static void EndScene()
        {
            LoadingScene = false;
            FlushPendingActivate();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Tick();
        }

        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Tick();
            }
            return cond();
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Tick()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            if (s_InFrame) throw new InvalidOperationException("Engine.Tick called from inside a frame");
            s_InFrame = true;
            try
            {
                LoadingScene = false;
                FlushPendingActivate();
                RunMainThreadQueue();

                Time.AdvanceFrame(FrameTime);

                RunStarts();
                // FixedUpdate runs exactly once per Tick here, whatever FrameTime is. Unity runs
                // it zero or more times a frame to keep pace with Time.fixedDeltaTime.
                CallEach(m => m.FixedUpdate);
                CallEach(m => m.Update);
                RunInvokes();
                StepCoroutines(Phase.Update);
                RaiseOnUpdate();
                CallEach(m => m.LateUpdate);
                // Nothing renders between LateUpdate and this step, while in Unity
                // WaitForEndOfFrame resumes only after cameras and GUI have rendered.
                StepCoroutines(Phase.EndOfFrame);
                ProcessDeferredDestroys();
                Input.EndFrame();
            }
            finally
            {
                s_InFrame = false;
            }
            if (SleepPerFrameMs > 0) Thread.Sleep(SleepPerFrameMs);
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour (what Unity does when the player quits).</summary>
        public static void Quit()
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb && mb.m_Awoken) SendLifecycle(mb, mb.Messages.OnApplicationQuit);
            Application.s_Quitting = true;
            try { PlayerPrefs.Save(); } catch (Exception e) { Console.Error.WriteLine("PlayerPrefs.Save at quit failed: " + e.Message); }
        }

        /// <summary>Destroys every object, clears coroutines, timers and queues, resets Time (tests reuse one process).</summary>
        public static void Reset()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            LoadingScene = false;
            foreach (var go in s_GameObjects.ToArray())
                if (go && go.transform.m_Parent == null)
                {
                    try { go.DestroyNow(); } catch (Exception e) { Console.Error.WriteLine(e); }
                }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_PendingActivate.Clear();
            s_Coroutines.Clear();
            s_DeferredDestroy.Clear();
            s_Invokes.Clear();
            lock (s_MainThreadQueue) s_MainThreadQueue.Clear();
            CaughtExceptions.Clear();
            Time.ResetTime();
            Input.ResetAll();
            Resources.ClearCache();
            // Reseeding with 0 makes every run after Reset draw the same random sequence. Unity
            // starts Random from a varying seed.
            Random.InitState(0);
            Application.s_Quitting = false;
            try { OnReset?.Invoke(); } catch (Exception e) { Console.Error.WriteLine(e); }
        }

        // ---------------- registry ----------------

        internal static void RegisterGameObject(GameObject go) { lock (s_Lock) s_GameObjects.Add(go); }
        internal static void UnregisterGameObject(GameObject go) { lock (s_Lock) s_GameObjects.Remove(go); }
        internal static void RegisterBehaviour(MonoBehaviour mb) { lock (s_Lock) s_Behaviours.Add(mb); }
        internal static void UnregisterBehaviour(MonoBehaviour mb)
        {
            lock (s_Lock)
            {
                s_Behaviours.Remove(mb);
                s_PendingStart.Remove(mb);
                s_PendingActivate.Remove(mb);
            }
        }

        internal static GameObject[] AllGameObjects() { lock (s_Lock) return s_GameObjects.ToArray(); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (go.m_Destroyed) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static Component CreateComponent(Type t)
        {
            try
            {
                var c = (Component)Activator.CreateInstance(t, true);
                if (t.Assembly != typeof(Engine).Assembly) FillSerializedNulls(c, 0);
                return c;
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
                return (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        /// <summary>
        /// As Unity's serializer does for a script's component: a serialized field left null gets an empty
        /// array, list or string, or a new instance of its [Serializable] class (UnityEvent among them).
        /// </summary>
        static void FillSerializedNulls(object o, int depth)
        {
            // Fields inside objects more than three levels below the component are left null here.
            // Unity's serializer goes ten levels deep.
            if (depth > 3) return;
            for (var type = o.GetType(); type != null && type.Assembly != typeof(Engine).Assembly; type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(o) != null) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    var ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) v = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                             && !ft.IsGenericTypeDefinition && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        v = Activator.CreateInstance(ft, true);
                        FillSerializedNulls(v, depth + 1);
                    }
                    if (v != null) f.SetValue(o, v);
                }
            }
        }

        // ---------------- lifecycle ----------------

        /// <summary>Awake (once) and OnEnable (if enabled) for a behaviour whose GameObject is active in the hierarchy.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || (mb.m_GameObject != null && mb.m_GameObject.IsAsset)) return;
            if (LoadingScene)
            {
                lock (s_Lock) if (!s_PendingActivate.Contains(mb)) s_PendingActivate.Add(mb);
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                SendLifecycle(mb, mb.Messages.Awake);
                if (mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                SendLifecycle(mb, mb.Messages.OnEnable);
                if (!mb.m_Started && !mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    lock (s_Lock) s_PendingStart.Add(mb);
                }
            }
        }

        internal static void Deactivate(MonoBehaviour mb)
        {
            lock (s_Lock) s_PendingActivate.Remove(mb);
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            SendLifecycle(mb, mb.Messages.OnDisable);
        }

        /// <summary>The GameObject's active-in-hierarchy state changed: tell its components and its active descendants.</summary>
        internal static void PropagateActive(GameObject go, bool active)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (active && !go.activeInHierarchy) return; // deactivated by a callback
                c.OnHierarchyActiveChanged(active);
            }
            foreach (var ch in go.transform.m_Children.ToArray())
                if (ch.m_GameObject.activeSelf && !ch.m_Destroyed) PropagateActive(ch.m_GameObject, active);
        }

        static void FlushPendingActivate()
        {
            while (true)
            {
                MonoBehaviour[] pending;
                lock (s_Lock)
                {
                    if (s_PendingActivate.Count == 0) return;
                    pending = s_PendingActivate.ToArray();
                    s_PendingActivate.Clear();
                }
                foreach (var mb in pending)
                    if (!mb.m_Destroyed && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) Activate(mb);
            }
        }

        static void RunStarts()
        {
            MonoBehaviour[] pending;
            lock (s_Lock)
            {
                pending = s_PendingStart.ToArray();
                s_PendingStart.Clear();
            }
            foreach (var mb in pending)
            {
                if (mb.m_Destroyed || mb.m_Started) continue;
                if (!mb.isActiveAndEnabled) { lock (s_Lock) s_PendingStart.Add(mb); continue; }
                mb.m_Started = true;
                mb.m_StartQueued = false;
                var mi = mb.Messages.Start;
                if (mi == null) continue;
                object r = Invoke(mb, mi, null);
                if (r is IEnumerator e && mb) mb.StartCoroutine(e);
            }
        }

        static void CallEach(Func<MessageTable, MethodInfo> pick)
        {
            MonoBehaviour[] all;
            lock (s_Lock) all = s_Behaviours.ToArray();
            foreach (var mb in all)
            {
                var mi = pick(mb.Messages);
                if (mi == null || !mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                Invoke(mb, mi, null);
            }
        }

        internal static void SendLifecycle(MonoBehaviour mb, MethodInfo mi)
        {
            if (mi != null) Invoke(mb, mi, null);
        }

        internal static object Invoke(MonoBehaviour mb, MethodInfo mi, object[] args)
        {
            try
            {
                return mi.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void ReportException(Exception e)
        {
            CaughtExceptions.Add(e);
            Debug.LogException(e);
            if (ThrowOnException) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        }

        static void RaiseOnUpdate()
        {
            var h = OnUpdate;
            if (h == null) return;
            foreach (Action a in h.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { ReportException(e); }
            }
        }

        static void RunMainThreadQueue()
        {
            while (true)
            {
                Action a;
                lock (s_MainThreadQueue)
                {
                    if (s_MainThreadQueue.Count == 0) return;
                    a = s_MainThreadQueue.Dequeue();
                }
                try { a(); } catch (Exception e) { ReportException(e); }
            }
        }

        // ---------------- coroutines ----------------

        internal static void StartCoroutine(Coroutine co)
        {
            co.m_Waiting = s_RunNow;
            if (co.Step(Phase.Immediate)) return;
            lock (s_Lock) s_Coroutines.Add(co);
        }

        static void StepCoroutines(Phase phase)
        {
            Coroutine[] all;
            lock (s_Lock) all = s_Coroutines.ToArray();
            foreach (var co in all)
            {
                if (co.Step(phase) || co.m_Done)
                    lock (s_Lock) s_Coroutines.Remove(co);
            }
        }

        // ---------------- Invoke ----------------

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            lock (s_Lock) s_Invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            lock (s_Lock) s_Invokes.RemoveAll(e => e.target == (object)mb && (method == null || e.method == method));
        }

        static void RunInvokes()
        {
            InvokeEntry[] all;
            lock (s_Lock) all = s_Invokes.ToArray();
            foreach (var e in all)
            {
                if (!e.target) { lock (s_Lock) s_Invokes.Remove(e); continue; }
                if (Time.time < e.time || !e.target.gameObject.activeInHierarchy) continue;
                if (e.repeat > 0f) e.time += e.repeat;
                else lock (s_Lock) s_Invokes.Remove(e);
                var mi = MessageTable.FindMethod(e.target.GetType(), e.method, 0);
                if (mi == null) { Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called."); continue; }
                Invoke(e.target, mi, null);
            }
        }

        // ---------------- destroy ----------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            lock (s_Lock) s_DeferredDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void ProcessDeferredDestroys()
        {
            (Object obj, float time)[] all;
            lock (s_Lock) all = s_DeferredDestroy.ToArray();
            foreach (var d in all)
            {
                if (d.time > Time.time + 1e-6f) continue;
                lock (s_Lock) s_DeferredDestroy.Remove(d);
                if (d.obj.m_Destroyed) continue;
                try { d.obj.DestroyNow(); }
                catch (Exception e) { ReportException(e); }
            }
        }
    }

    /// <summary>Per-type cache of the MonoBehaviour messages, found by reflection up the class chain.</summary>
    internal sealed class MessageTable
    {
        static readonly Dictionary<Type, MessageTable> s_Cache = new Dictionary<Type, MessageTable>();
        public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;

        public static MessageTable For(Type t)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(t, out var mt)) return mt;
                mt = new MessageTable
                {
                    Awake = FindMethod(t, "Awake", 0),
                    OnEnable = FindMethod(t, "OnEnable", 0),
                    Start = FindMethod(t, "Start", 0),
                    Update = FindMethod(t, "Update", 0),
                    FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                    LateUpdate = FindMethod(t, "LateUpdate", 0),
                    OnDisable = FindMethod(t, "OnDisable", 0),
                    OnDestroy = FindMethod(t, "OnDestroy", 0),
                    OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
                };
                s_Cache[t] = mt;
                return mt;
            }
        }

        /// <summary>Most derived instance method of that name and parameter count, any visibility, up to MonoBehaviour.</summary>
        public static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            for (var c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(Behaviour) && c != typeof(Component) && c != typeof(Object); c = c.BaseType)
            {
                foreach (var m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount) return m;
            }
            return null;
        }
    }
}
