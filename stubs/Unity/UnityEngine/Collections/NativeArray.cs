// Stand-in for the Unity engine API (Unity.Collections: NativeArray<T>, Allocator, NativeArrayOptions); not Unity's code.
// Backed by a managed array. A NativeArray can also be a view on another array (the engine stand-in uses this for
// Texture2D.GetRawTextureData<T>, so writes through the view reach the texture as in Unity).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// Each NativeArray here is a managed buffer plus an offset and a length, and the internal view
    /// constructor shares a buffer without copying; there is no job safety system, so disposal and
    /// bounds are tracked per struct copy.
    /// </summary>
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        T[] m_Buffer;
        int m_Offset;
        int m_Length;
        Allocator m_Allocator;

        /// <summary>
        /// NativeArrayOptions is ignored and the managed array is always zeroed, whereas Unity
        /// leaves UninitializedMemory contents undefined.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", "allocator");
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be >= 0");
            m_Buffer = new T[length];
            m_Offset = 0;
            m_Length = length;
            m_Allocator = allocator;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array, m_Buffer, array.Length);
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator)
        {
            array.CheckCreated();
            Array.Copy(array.m_Buffer, array.m_Offset, m_Buffer, 0, array.m_Length);
        }

        /// <summary>Stand-in: a view on buffer[offset .. offset+length) that shares its storage (no copy).</summary>
        internal NativeArray(T[] buffer, int offset, int length)
        {
            m_Buffer = buffer;
            m_Offset = offset;
            m_Length = length;
            m_Allocator = Allocator.None;
        }

        /// <summary>Stand-in: the backing array (see Offset).</summary>
        internal T[] Buffer { get { return m_Buffer; } }
        internal int Offset { get { return m_Offset; } }

        public int Length { get { return m_Length; } }

        public bool IsCreated { get { return m_Buffer != null; } }

        public T this[int index]
        {
            get { CheckIndex(index); return m_Buffer[m_Offset + index]; }
            set { CheckIndex(index); m_Buffer[m_Offset + index] = value; }
        }

        void CheckCreated()
        {
            if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray has been deallocated, it is not allowed to access it");
        }

        void CheckIndex(int index)
        {
            CheckCreated();
            if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + m_Length + "' Length.");
        }

        /// <summary>
        /// Only this struct copy is cleared, so copies taken before Dispose keep reading the
        /// buffer; in Unity with safety checks on, those copies throw.
        /// </summary>
        public void Dispose()
        {
            if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray is already disposed");
            if (m_Allocator == Allocator.None) throw new InvalidOperationException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
            m_Buffer = null;
            m_Length = 0;
        }

        public void CopyFrom(T[] array)
        {
            CheckCreated();
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, 0, m_Buffer, m_Offset, m_Length);
        }

        public void CopyFrom(NativeArray<T> array)
        {
            CheckCreated();
            array.CheckCreated();
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array.m_Buffer, array.m_Offset, m_Buffer, m_Offset, m_Length);
        }

        public void CopyTo(T[] array)
        {
            CheckCreated();
            if (array.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(m_Buffer, m_Offset, array, 0, m_Length);
        }

        public T[] ToArray()
        {
            var a = new T[m_Length];
            CopyTo(a);
            return a;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public bool Equals(NativeArray<T> other)
        {
            return m_Buffer == other.m_Buffer && m_Offset == other.m_Offset && m_Length == other.m_Length;
        }

        public override bool Equals(object obj) { return obj is NativeArray<T> && Equals((NativeArray<T>)obj); }

        public override int GetHashCode() { return m_Buffer == null ? 0 : m_Buffer.GetHashCode() ^ m_Offset; }

        public static bool operator ==(NativeArray<T> left, NativeArray<T> right) { return left.Equals(right); }

        public static bool operator !=(NativeArray<T> left, NativeArray<T> right) { return !left.Equals(right); }
    }
}
