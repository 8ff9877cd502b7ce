/*
 * Keeps one shared table of objects keyed by a non-empty string id. Each entry is a record holding
 * the object, its type name, a reference count and a persistence mode. Push adds a record or bumps
 * its count. Get, Reserve, Pop and Release raise or lower the count, and Peek reads without
 * changing it. When a count falls to zero, Decrement removes the record, queues it with an expiry
 * time for Prune, or keeps it, depending on the mode. A single static lock guards the table and
 * the deletion queue, and MagicConvert hands callers a related type, mostly converting between
 * textures and texture containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;

using Bradaza.Core;
using Bradaza.Asset;
using Bradaza.Serialization;

namespace Bradaza.Utils
{
    /// <summary>
    /// Every static member works through Instance, so _references and _toDelete live on the one
    /// singleton object.
    /// </summary>
    [Serializable]
    [ExecuteInEditMode]
    internal class ReferencePool : Singleton<ReferencePool>
    {
        /// <summary>
        /// Chooses what Decrement does once a record's count reaches zero: Immediate removes it at
        /// once, Delayed queues it for Prune after _delayedTimeout, and Persist keeps it with a
        /// count of zero.
        /// </summary>
        public enum PersistMode
        {
            Immediate,
            Delayed,
            Persist,
        };

        /// <summary>
        /// Records implement Unity's serialization callbacks to turn obj into _objBytes before
        /// serializing and to rebuild obj from those bytes afterwards.
        /// </summary>
        [Serializable]
        internal class ReferenceRecord : ISerializationCallbackReceiver
        {
            public string guid;
            /// <summary>
            /// Full type name as a string; both callbacks and MagicConvert pick their path by
            /// comparing it with StartsWith or Equals, so it must match the names used there.
            /// </summary>
            public string type;
            public object obj;
            public PersistMode persisteMode;
            /// <summary>
            /// Set by Decrement for Delayed records to Epoch.Current() plus _delayedTimeout, in
            /// whatever units Epoch.Current returns, and read by Prune.
            /// </summary>
            public int expireAt;
            /// <summary>
            /// Turned off by OnBeforeSerialize when the object's type is not marked serializable;
            /// both callbacks then skip this record.
            /// </summary>
            public bool serialize = true;

            /// <summary>
            /// Filled only while null or empty, so a filled array is kept as is on later
            /// serializations.
            /// </summary>
            [SerializeField]
            protected byte[] _objBytes = null;
            // A texture's raw bytes are read back with the size, format and mip chain they were
            // taken with.
            [SerializeField]
            protected int _textureWidth, _textureHeight;
            [SerializeField]
            protected TextureFormat _textureFormat;
            [SerializeField]
            protected bool _textureMipChain;
            /// <summary>
            /// Reference count; Push starts it at 1 and Decrement never leaves it below 0.
            /// </summary>
            public int count;

            /// <summary>
            /// Empties the whole pool, whatever the counts or modes of its records.
            /// </summary>
            public void OnApplicationQuit()
            {
                ReferencePool.Clear();
            }

            /// <summary>
            /// Walks the current call stack and returns true if any frame's method name contains
            /// "DrawEditor"; both callbacks return early in that case.
            /// </summary>
            private bool IsInGUI()
            {
                var trace = new System.Diagnostics.StackTrace();
                for (int i = 0; i < trace.FrameCount; i++)
                {
                    if (trace.GetFrame(i).GetMethod().Name.Contains("DrawEditor"))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Rebuilds obj only when the pool-wide _isSerializable flag is set, obj is null, bytes
            /// exist and serialize is on. The decoder is chosen by the type-name prefix and mirrors
            /// the encoder in OnBeforeSerialize.
            /// </summary>
            public void OnAfterDeserialize()
            {
                if (!ReferencePool._isSerializable)
                    return;

                if (IsInGUI())
                    return;

                if (obj == null && _objBytes != null && _objBytes.Length > 0 && serialize)
                {
                    // Creates the instance with its parameterless constructor and fills it with
                    // ReadFromBytes, the reverse of ProtobufToBytes.
                    if (type.StartsWith("Bradaza.Core.Primitive"))
                    {
                        Type primitiveType = Type.GetType(type);
                        IPrimitive classObj = (IPrimitive)Activator.CreateInstance(primitiveType);
                        classObj.ReadFromBytes(_objBytes);
                        obj = classObj;
                    }
                    else if (type.StartsWith("WelsaDex.Primitives.Primitive"))
                    {
                        // Google.Protobuf message classes expose a static Parser property.
                        // Reflection reads it and calls ParseFrom(byte[]) on it, the reverse of
                        // ToByteArray.
                        Type primitiveType = Type.GetType(type);
                        if (primitiveType == null)
                        {
                            Debug.LogError("Failed to get primitiveType from : " + type);
                            return;
                        }

                        object classObj = Activator.CreateInstance(primitiveType);
                        if (classObj == null)
                        {
                            Debug.LogError("Failed to init classObj");
                            return;
                        }
                        PropertyInfo prop = primitiveType.GetProperty("Parser");
                        MethodInfo getter = prop.GetGetMethod();
                        object parser = getter.Invoke(null, null);
                        MethodInfo method = parser.GetType().GetMethod("ParseFrom", new[] { typeof(byte[]) });
                        obj = method.Invoke(parser, new object[] { _objBytes });
                    }
                    else
                    {
                        // Builds a texture with the stored width, height, format and mip flag,
                        // then loads the raw bytes into it. The return skips the BinaryFormatter
                        // fallback below.
                        if (type.Equals("UnityEngine.Texture2D"))
                        {
                            if (_objBytes.Length > 0)
                            {
                                Texture2D texture2d = new Texture2D(_textureWidth, _textureHeight, _textureFormat, _textureMipChain);
                                texture2d.LoadRawTextureData(_objBytes);
                                obj = texture2d;
                                return;
                            }
                        }

                        // Any other type is read back with BinaryFormatter, which matches the
                        // fallback in OnBeforeSerialize.
                        using (MemoryStream memStream = new MemoryStream(_objBytes))
                        {
                            IFormatter bf = new BinaryFormatter();
                            obj = bf.Deserialize(memStream);
                        }
                    }
                }
            }

            /// <summary>
            /// Encodes obj once, while _objBytes is still empty, using the same type-name dispatch
            /// that OnAfterDeserialize uses to decode.
            /// </summary>
            public void OnBeforeSerialize()
            {
                if (!ReferencePool._isSerializable)
                    return;

                if (IsInGUI())
                    return;

                if (obj != null && (_objBytes == null || _objBytes.Length <= 0) && serialize)
                {
                    Type objType = obj.GetType();

                    if (type.StartsWith("Bradaza.Core.Primitive"))
                    {
                        IPrimitive classObj = (IPrimitive)obj;
                        _objBytes = classObj.ProtobufToBytes();
                    }
                    else if (type.StartsWith("WelsaDex.Primitives.Primitive"))
                    {
                        IMessage classObj = (IMessage)obj;
                        _objBytes = classObj.ToByteArray();
                    }
                    else if (type.Equals("UnityEngine.Texture2D"))
                    {
                        Texture2D tex = obj as Texture2D;
                        // Stores the raw pixel data together with its layout. The mip flag is true
                        // whenever there is more than one level: a 256x256 texture with a full
                        // chain has 9 levels, giving true, and a single-level texture gives false.
                        _objBytes = tex.GetRawTextureData();
                        _textureWidth = tex.width;
                        _textureHeight = tex.height;
                        _textureFormat = tex.format;
                        _textureMipChain = tex.mipmapCount > 1;
                    }
                    else
                    {
                        // A type not marked serializable is warned about once; setting serialize
                        // to false makes both callbacks ignore the record afterwards.
                        if (!objType.IsSerializable)
                        {
                            Debug.LogWarning("Asking to serialize type: " + objType.ToString() + " which is not serializable, id: " + guid);
                            serialize = false;
                            return;
                        }

                        using (MemoryStream memStream = new MemoryStream())
                        {
                            try
                            {
                                // If serialization throws, the exception is logged and _objBytes
                                // stays empty, so the next OnBeforeSerialize tries again.
                                IFormatter bf = new BinaryFormatter();
                                bf.Serialize(memStream, obj);
                                _objBytes = memStream.ToArray();
                            }
                            catch(Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }

                }
            }
        };

        /// <summary>
        /// A closed, non-generic Tuplets subclass used as the map's backing field.
        /// </summary>
        [Serializable]
        internal class TupletsSReferenceRecord : Tuplets<string, ReferenceRecord> {}

        [Serializable]
        internal class ReferencePoolMap : SerializableDictionary<string, ReferenceRecord>
        {
            public TupletsSReferenceRecord __tuplets = new TupletsSReferenceRecord();

            /// <summary>
            /// Exposes the concrete field through the base type. The setter casts, so assigning any
            /// other Tuplets subtype throws InvalidCastException.
            /// </summary>
            public override Tuplets<string, ReferenceRecord> _tuplets
            {
                get { return (Tuplets<string, ReferenceRecord>)__tuplets; }
                set { __tuplets = (TupletsSReferenceRecord)value; }
            }
        };

        /// <summary>
        /// Starts false; while false, both record callbacks return immediately and no bytes are
        /// written or read.
        /// </summary>
        protected static bool _isSerializable = false;
        /// <summary>
        /// A single lock shared by every static method. C# locks are re-entrant, so Decrement can
        /// lock again while Get already holds it.
        /// </summary>
        protected static object _lock = new object();
        /// <summary>
        /// Grace period added to Epoch.Current() when a Delayed record reaches zero; for example, a
        /// record released at 100 gets expireAt 130.
        /// </summary>
        protected static int _delayedTimeout = 30;

        public ReferencePoolMap _references = new ReferencePoolMap();
        /// <summary>
        /// Ids of Delayed records waiting for Prune. An id can appear more than once; Prune drops
        /// the extra entries once the record is gone.
        /// </summary>
        protected List<string> _toDelete = new List<string>();

        /// <summary>
        /// Clear the references pool, this will ultimately destroy all reference records without worry about their expiry or count etc
        /// </summary>
        public static void Clear()
        {
            // Only the table is emptied; leftover ids in _toDelete are discarded later by Prune,
            // because their lookup fails.
            lock (_lock)
            {
                Instance._references.Clear();
            }
        }

        /// <summary>
        /// Insert an object reference into the reference pool
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <param name="obj"></param>
        /// <param name="persistMode"></param>
        public static void Push<T>(string guid, T obj, PersistMode persistMode = PersistMode.Immediate)
        {
            // Names the record after the static type T, not the runtime type of obj.
            // Push<object>(id, texture) stores "System.Object", so the texture paths in the
            // callbacks and MagicConvert do not apply.
            Push(guid, typeof(T).ToString(), obj, persistMode);
        }

        /// <summary>
        /// Insert an object reference into the reference pool
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <param name="persistMode"></param>
        public static void Push(string guid, Type type, object obj, PersistMode persistMode = PersistMode.Immediate)
        {
            Push(guid, type.ToString(), obj, persistMode);
        }

        /// <summary>
        /// Insert an object reference into the reference pool, if the guid already exists its count is incremented
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <param name="persistMode"></param>
        public static void Push(string guid, string type, object obj, PersistMode persistMode = PersistMode.Immediate)
        {
            // An empty id throws, but a null object only logs a warning; that record is still
            // stored.
            if(string.IsNullOrEmpty(guid))
                throw new Exception("Invalid guid, must be a non empty/null value");

            if (obj == null)
                Debug.LogWarning("ReferencePool.Push called with null object for guid: " + guid);

            ReferenceRecord existingRecord = null;
            // For an id already present, only the count rises and the new type, object and mode
            // are ignored. Pushing x and then y under "a" leaves count 2 with obj still x.
            if(!Instance._references.TryGetValue(guid, out existingRecord))
            {
                existingRecord = new ReferenceRecord();
                existingRecord.guid = guid;
                existingRecord.type = type;
                existingRecord.obj = obj;
                existingRecord.count = 1;
                existingRecord.persisteMode = persistMode;
            }
            else
            {
                existingRecord.count++;
            }

            // The lock covers only the store into the table.
            lock (_lock)
            {
                Instance._references[guid] = existingRecord;
            }
        }

        /// <summary>
        /// Returns true if a reference with this guid exists in the pool
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool Exists(string guid)
        {
            // Checks only for presence; no count changes.
            lock (_lock)
            {
                return Instance._references.ContainsKey(guid);
            }
        }
        

        /// <summary>
        /// Returns true if the object is found in the ref pool, with the item passed in if found
        /// This does increment the object reference count, so be sure to call Pop after or it will result
        /// in objects never being removed, copies the method call signature of TryGetComponent to be consistent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guid"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool Get<T>(string guid, out T item) where T : class
        {
            // Increments the count, so each successful call needs a matching Pop or Release before
            // the record can be removed or queued.
            var rec = Get(guid, true, false);
            if (rec != null)
            {
                item = MagicConvert<T>(rec);
                return true;
            }

            item = null;
            return false;
        }   

        /// <summary>
        /// Drops the record whatever its count or mode; any queued id for it is discarded by the
        /// next Prune.
        /// </summary>
        public static void Remove(string guid)
        {
            lock (_lock)
            {
                if (Instance._references.ContainsKey(guid))
                    Instance._references.RemoveKey(guid);
            }
        }

        /// <summary>
        /// Returns the record, or null, without touching its count.
        /// </summary>
        public static ReferenceRecord Peek(string guid)
        {
            return Get(guid, false, false);
        }

        public static bool Peek<T>(string guid, out T item) where T : class
        {
            var rec = Get(guid, false, false);
            if (rec != null)
            {
                item = MagicConvert<T>(rec);
                return true;
            }

            item = null;
            return false;
        }

        /// <summary>
        /// Unboxes obj directly without MagicConvert. A boxed value of another type throws
        /// InvalidCastException, and a null obj throws NullReferenceException.
        /// </summary>
        public static bool PeekValueType<T>(string guid, out T item) where T : struct
        {
            var rec = Get(guid, false, false);
            if (rec != null)
            {
                item = (T)rec.obj;
                return true;
            }

            item = new T();
            return false;
        }

        /// <summary>
        /// Decrements the count and returns the record even when that decrement has just removed it
        /// from the table.
        /// </summary>
        public static ReferenceRecord Pop(string guid)
        {
            return Get(guid, false, true);
        }

        /// <summary>
        /// Returns false when the conversion gives null, even though the count has already been
        /// lowered.
        /// </summary>
        public static bool Pop<T>(string guid, out T item) where T : class
        {
            var rec = Get(guid, false, true);
            if (rec != null)
            {
                item = MagicConvert<T>(rec);
                if (item == null)
                    return false;
                return true;
            }

            item = null;
            return false;
        }

        public static bool PopValueType<T>(string guid, out T item) where T : struct
        {
            var rec = Get(guid, false, true);
            if (rec != null)
            {
                item = (T)rec.obj;
                return true;
            }

            item = new T();
            return false;
        }

        /// <summary>
        /// Returns obj unchanged when the requested type's name equals the stored name. Otherwise
        /// it tries a small table of texture conversions, then falls back to a plain cast. Each
        /// conversion builds a new object on every call.
        /// </summary>
        protected static T MagicConvert<T>(ReferenceRecord record) where T : class
        {
            Type convertTo = typeof(T);

            // If we are requesting a type that is the same as the pooled obj just return it
            if (convertTo.ToString() == record.type)
                return (T)record.obj;

            // Null objects are just null
            if (record.obj == null)
            {
                // A null object under a different type name is removed from the pool whatever its
                // count. A null with a matching name was already returned above without removal.
                Debug.LogError("Can't convert null obj: " + record.guid + " removing from pool");
                Remove(record.guid);
                return null;
            }

            // most common case needed to be converted right now is textures, either from primitives or containers
            if (convertTo == typeof(Texture2D))
            {
                if (record.type == "Bradaza.Core.PrimitiveTexture")
                {
                    PrimitiveTexture primTex = (PrimitiveTexture)record.obj;
                    PrimitiveTextureContainer ptc = new PrimitiveTextureContainer();
                    ptc.TextureData = primTex;
                    // Wraps the pooled texture data in a fresh container and builds a texture from
                    // it with refresh set to true.
                    return ptc.CreateTexture(refresh: true) as T;

                }
                else if (record.type == "Bradaza.Core.PrimitiveTextureContainer" || record.type == "Bradaza.Core.Primitive")
                {
                    // Records named as either the container type or the bare primitive type are
                    // cast straight to a container here, so their obj must really be a container.
                    PrimitiveTextureContainer ptc = (PrimitiveTextureContainer)record.obj;
                    return ptc.CreateTexture(refresh: true) as T;
                }
            }
            else if (convertTo == typeof(PrimitiveTextureContainer))
            {
                // convert from texture2d
                if (record.type == "UnityEngine.Texture2D")
                {
                    PrimitiveTextureContainer ptc = new PrimitiveTextureContainer();
                    // The container is filled from the pooled texture; the pooled object itself is
                    // left in place.
                    ptc.ConvertFromTexture2D((Texture2D)record.obj);
                    return ptc as T;
                }
                else if (record.type == "Bradaza.Core.PrimitiveTexture")
                {
                    PrimitiveTextureContainer ptc = new PrimitiveTextureContainer();
                    PrimitiveTexture primTex = (PrimitiveTexture)record.obj;
                    ptc.TextureData = primTex;
                    return ptc as T;
                }
            }
            else if(convertTo == typeof(Primitive))
            {
                if(record.type == "UnityEngine.Texture2D")
                {
                    // compress to primitive container
                    PrimitiveTextureContainer ptc = new PrimitiveTextureContainer();
                    // The texture is read inside TALSALIODispatcher.Invoke, and the container is
                    // returned as soon as that call returns.
                    TALSALIODispatcher.Invoke(delegate { ptc.ConvertFromTexture2D((Texture2D)record.obj); });
                    return ptc as T;
                }
            }

            // Otherwise just go for it
            T returnVal = null;
            // The fallback cast logs both type names and rethrows when it fails, so callers see
            // the cast exception.
            try
            {
                returnVal = (T)record.obj;
            }
            catch (Exception e)
            {
                Debug.LogError("Caught exception while converting record.obj: " + record.type + " to: " + convertTo.ToString());
                Debug.LogException(e);
                throw e;
            }

            return returnVal;
        }

        /// <summary>
        /// Raises the count of an existing record without converting it, giving the same count
        /// change as Get&lt;T&gt;; returns whether the id was found.
        /// </summary>
        public static bool Reserve(string guid)
        {
            var x = Peek(guid);
            if (x != null)
                Increment(x);
            return x != null;
        }

        /// <summary>
        /// Lowers the count through Decrement, so it can remove or queue the record just as Pop
        /// does; returns whether the id was found.
        /// </summary>
        public static bool Release(string guid)
        {
            var x = Peek(guid);
            if (x != null)
                Decrement(x);
            return x != null;
        }

        /// <summary>
        /// The shared lookup behind Get, Peek and Pop. The two flags choose whether the count is
        /// raised, lowered or left alone, all under the lock.
        /// </summary>
        protected static ReferenceRecord Get(string guid, bool increment = true, bool decrement = false)
        {
            ReferenceRecord rec = null;
            lock(_lock)
            {
                if (Instance._references.TryGetValue(guid, out rec))
                {
                    if (increment)
                        Increment(rec);

                    if (decrement)
                        Decrement(rec);
                }
            }
            return rec;
        }

        /// <summary>
        /// Example: a Delayed record at count 1 goes to 0, gets expireAt now plus 30 and is queued.
        /// Lowering it again gives -1, which fails the equality check, so it is not queued twice,
        /// and it is then clamped back to 0.
        /// </summary>
        protected static int Decrement(ReferenceRecord record)
        {
            record.count--;
            if (record.count <= 0)
            {
                switch (record.persisteMode)
                {
                    case PersistMode.Immediate:
                        lock (_lock)
                        {
                            UnityEngine.Debug.Log("ReferencePool removing: " + record.guid + " => " + record.type);
                            Instance._references.RemoveKey(record.guid);
                        }
                        break;
                    case PersistMode.Delayed:
                        if (record.count == 0)
                        {
                            record.expireAt = Epoch.Current() + _delayedTimeout;
                            lock (_lock)
                            {
                                Instance._toDelete.Add(record.guid);
                            }
                        }
                        break;
                    case PersistMode.Persist:
                        // dun nothin, we are keepin this one!
                        break;
                }
            }

            // The clamp keeps the count at zero, so a later Push or Get starts counting from 0
            // again.
            if (record.count < 0)
                record.count = 0;

            return record.count;
        }

        /// <summary>
        /// Raises the count without any lock of its own; inside Get it runs under the caller's
        /// lock.
        /// </summary>
        protected static int Increment(ReferenceRecord record)
        {
            record.count++;
            return record.count;
        }

        /// <summary>
        /// Deletes queued Delayed records whose expiry has passed. With expireAt 130, a call at 120
        /// keeps the record, and a call at 130 removes it, because 130 is not greater than 130.
        /// </summary>
        public static void Prune()
        {
            lock(_lock)
            {
                int cnt = Instance._toDelete.Count;
                if (cnt <= 0)
                    return; // early out if we don't have things to delete

                int now = Epoch.Current();
                ReferenceRecord rec = null;

                // delete from back to front to improve multithreaded accesses safety
                for (int i = cnt - 1; i >= 0; i--)
                {
                    // Going backwards also means RemoveAt(i) shifts only entries that have already
                    // been visited.
                    string guid = Instance._toDelete[i];
                    if (Instance._references.TryGetValue(guid, out rec))
                    {
                        if (rec.expireAt > now)
                            continue;

                        Instance._toDelete.RemoveAt(i);
                        Instance._references.Remove(guid);
                    }
                    else
                    {
                        // Ids whose record is already gone, through Remove, Clear or an earlier
                        // duplicate entry, are simply dropped from the queue.
                        Instance._toDelete.RemoveAt(i);
                    }
                }
            }
        }
    }
}
