using System;
using System.Collections.Generic;
using Bradaza.Asset;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace Bradaza.Utils
{
    /// <summary>
    /// A reference-counted cache of engine objects by guid. Insert and Reference add a reference,
    /// Release takes one away; when the last one goes the entry is removed (see Release). Each entry may keep the primitive it was built from. Derived pools (PoolMesh,
    /// PoolTex2D, PoolMaterial) declare their own Instance and Ready as singletons.
    /// </summary>
    [Serializable]
    internal class Pool<T> where T : class
    {
        protected static object _instanceLock = new object();
        private static Pool<T> _poolInstance = null;

        public static Pool<T> Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_poolInstance == null)
                    {
                        _poolInstance = new Pool<T>();
                    }

                    return _poolInstance;
                }
            }
        }

        public static bool Ready
        {
            get
            {
                lock (_instanceLock)
                {
                    return _poolInstance != null;
                }
            }
        }

        protected class Entry
        {
            public T item;
            public Primitive source;
            public int references;
        }

        protected readonly object _lock = new object();
        protected readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        /// <summary>
        /// Adds a reference to key, storing item (and its source primitive) when the key is new or
        /// its object is gone. Returns the new reference count (0 for an empty key).
        /// </summary>
        public int Insert(string key, T item, Primitive source = null)
        {
            if (string.IsNullOrEmpty(key))
                return 0;

            lock (_lock)
            {
                Entry entry;
                if (!_entries.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    _entries.Add(key, entry);
                }

                if (!IsAlive(entry.item))
                    entry.item = item;
                if (source != null)
                    entry.source = source;

                entry.references++;
                return entry.references;
            }
        }

        /// <summary>
        /// True when key is pooled; item may still be null if its object was destroyed elsewhere.
        /// No reference is added.
        /// </summary>
        public bool Get(string key, out T item)
        {
            Primitive source;
            return Get(key, out item, out source);
        }

        public bool Get(string key, out T item, out Primitive source)
        {
            lock (_lock)
            {
                Entry entry;
                if (!string.IsNullOrEmpty(key) && _entries.TryGetValue(key, out entry))
                {
                    item = IsAlive(entry.item) ? entry.item : null;
                    source = entry.source;
                    return true;
                }
            }

            item = null;
            source = null;
            return false;
        }

        /// <summary>
        /// Takes one reference from key. At the last one the entry is removed and onDestroy is
        /// called with its object. The object itself is not destroyed here: after a load the
        /// fetch references are released while materials and renderers still use the textures
        /// and meshes (MaterialLoadResult.AttachMaterial, the schematic's post-load step), so
        /// the owner's onDestroy does any destroying. False when key is not pooled.
        /// </summary>
        public bool Release(string key, Action<T> onDestroy = null)
        {
            T dropped = null;
            lock (_lock)
            {
                Entry entry;
                if (string.IsNullOrEmpty(key) || !_entries.TryGetValue(key, out entry))
                    return false;

                entry.references--;
                if (entry.references > 0)
                    return true;

                _entries.Remove(key);
                dropped = entry.item;
            }

            if (onDestroy != null && IsAlive(dropped))
                onDestroy(dropped);

            return true;
        }

        /// <summary>
        /// True when key is pooled; no reference is added.
        /// </summary>
        public bool Exists(string key)
        {
            lock (_lock)
            {
                return !string.IsNullOrEmpty(key) && _entries.ContainsKey(key);
            }
        }

        /// <summary>
        /// Adds a reference to a pooled key and returns the new count; 0 when key is not pooled
        /// (nothing is added then).
        /// </summary>
        public int Reference(string key)
        {
            lock (_lock)
            {
                Entry entry;
                if (string.IsNullOrEmpty(key) || !_entries.TryGetValue(key, out entry))
                    return 0;

                entry.references++;
                return entry.references;
            }
        }

        /// <summary>
        /// Adds a reference to key, inserting item when key is not pooled.
        /// </summary>
        public void ReferenceOrInsert(string key, T item)
        {
            lock (_lock)
            {
                if (Reference(key) <= 0)
                    Insert(key, item);
            }
        }

        /// <summary>
        /// Makes the pool hold every key in keys, with one reference per occurrence (to be
        /// Released by the caller). Keys not pooled yet are fetched as primitives
        /// (RecordFetcher.Fetch) and built into objects on the main thread (CreateFromPrimitive).
        /// The returned job is queued; its items hold the object of every key found. A key that
        /// cannot be found is logged and left out; the job still succeeds.
        /// </summary>
        public PoolFetchMultipleJob Fetch(List<string> keys, int parentJobId = -1)
        {
            var job = new PoolFetchMultipleJob();
            job.parentId = parentJobId;
            job.name = "Pool.Fetch:(" + keys.Count + ")";
            job.mainThread = true;

            // Occurrences of each key not pooled yet; the first one inserts, the others reference.
            var missing = new Dictionary<string, int>();
            foreach (string key in keys)
            {
                if (string.IsNullOrEmpty(key))
                    continue;

                int count;
                if (missing.TryGetValue(key, out count))
                {
                    missing[key] = count + 1;
                }
                else if (Reference(key) > 0)
                {
                    T item;
                    Get(key, out item);
                    job.items[key] = item;
                }
                else
                {
                    missing[key] = 1;
                }
            }

            if (missing.Count <= 0)
            {
                job.functionNoOp = true;
                job.CompleteWithSuccess();
                MainQueue.Instance.Push(job);
                return job;
            }

            RecordJob recordJob = RecordFetcher.Fetch(new List<string>(missing.Keys), true, false, false, job.id);
            job.DependsOn(recordJob);

            job.function = (_) =>
            {
                foreach (var kvp in missing)
                {
                    string key = kvp.Key;
                    int references = kvp.Value;

                    // Another fetch may have pooled the key meanwhile.
                    if (Reference(key) > 0)
                    {
                        references--;
                    }
                    else
                    {
                        Primitive source;
                        T created = null;
                        if (recordJob.primitives.TryGetValue(key, out source) && source != null)
                            created = CreateFromPrimitive(source);

                        if (!IsAlive(created))
                        {
                            UnityEngine.Debug.LogWarning("Pool.Fetch: could not fetch: " + key);
                            continue;
                        }

                        Insert(key, created, source);
                        references--;
                    }

                    for (int i = 0; i < references; i++)
                        Reference(key);

                    T item;
                    Get(key, out item);
                    job.items[key] = item;
                }

                return true;
            };

            MainQueue.Instance.Push(job);
            return job;
        }

        /// <summary>
        /// Builds the pooled object from a fetched primitive; null when this pool cannot.
        /// </summary>
        protected virtual T CreateFromPrimitive(Primitive source)
        {
            return source as T;
        }

        /// <summary>
        /// Unity's null rules: a destroyed engine object counts as gone.
        /// </summary>
        protected static bool IsAlive(T item)
        {
            UObject uo = item as UObject;
            if (uo is not null)
                return uo != null;

            return item != null;
        }

        /// <summary>
        /// The job of Fetch: items maps every fetched key to its pooled object; result is free for
        /// the caller (e.g. the set of ids it asked for).
        /// </summary>
        public class PoolFetchMultipleJob : Job
        {
            public Dictionary<string, T> items = new Dictionary<string, T>();
            public HashSet<string> result;
        }
    }

    /// <summary>
    /// Pool of textures, built from PrimitiveTextureContainers when fetched.
    /// </summary>
    [Serializable]
    internal class PoolTex2D : Pool<Texture2D>
    {
        protected static PoolTex2D _instance = null;

        new public static PoolTex2D Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new PoolTex2D();
                    }

                    return _instance;
                }
            }
        }

        public new static bool Ready
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance != null;
                }
            }
        }

        protected override Texture2D CreateFromPrimitive(Primitive source)
        {
            var ptc = source as PrimitiveTextureContainer;
            return ptc != null ? ptc.CreateTexture(refresh: true) : null;
        }
    }

    /// <summary>
    /// Pool of materials, built from PrimitiveMaterialContainers when fetched.
    /// </summary>
    [Serializable]
    internal class PoolMaterial : Pool<Material>
    {
        protected static PoolMaterial _instance = null;

        new public static PoolMaterial Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new PoolMaterial();
                    }

                    return _instance;
                }
            }
        }

        public new static bool Ready
        {
            get
            {
                lock (_instanceLock)
                {
                    return _instance != null;
                }
            }
        }

        protected override Material CreateFromPrimitive(Primitive source)
        {
            var pmc = source as PrimitiveMaterialContainer;
            return pmc != null ? pmc.CreateMaterial() : null;
        }
    }
}
