/*
 * Wraps a native pointer to a block whose header holds a 32-bit type, a 32-bit length and, at
 * offset 8, a pointer to the data, and copies that data out as a string or byte array. Each
 * accessor calls Read first, which parses the header once and caches it. Free hands the block to
 * Wrapper, and the finalizer calls Free as well.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Bradaza.Core
{
    class Handle
    {
        protected uint _len = 0;
        protected uint _type = 0;
        protected IntPtr _ptr = IntPtr.Zero;
        protected IntPtr _ptrData = IntPtr.Zero;
        protected bool _read = false;

        public Handle(IntPtr ptr)
        {
            this._ptr = ptr;
        }

        public Handle() { this._ptr = IntPtr.Zero; }


        public IntPtr GetPtr()
        {
            return _ptr;
        }

        public void Read()
        {
            if (_read)
            {
                return;
            }
            _type = (uint)Marshal.ReadInt32(_ptr);
            _len = (uint)Marshal.ReadInt32(_ptr, 4);
            // The data pointer follows the two 4-byte fields, so it sits 8 bytes past the start.
            IntPtr ptrData = new IntPtr(_ptr.ToInt64() + 8);

            _ptrData = Marshal.ReadIntPtr(ptrData);
            _read = true;
        }

        public T To<T>() where T : class
        {
            this.Read();
            if (typeof(T) == typeof(string))
            {
                return (object)this.GetString() as T;
            }
            else if (typeof(T) == typeof(byte[])) 
            {
                return (object)this.GetBytes() as T;
            }
            else
            {
                // Any type other than string or byte[] yields null.
                return null;
            }
        }
        public string GetString()
        {
            this.Read();
            // Reads exactly _len bytes as ANSI text.
            String strData = Marshal.PtrToStringAnsi(_ptrData, (int)_len);
            return strData;
        }

        public byte[] GetBytes()
        {
            this.Read();
            byte[] byteData = new byte[_len];
            Marshal.Copy(_ptrData, byteData, 0, byteData.Length);
            return byteData;
        }

        public int GetLength()
        {
            this.Read();
            return (int)_len;
        }

        public void Free()
        {
            if (_ptr != IntPtr.Zero)
            {
                Wrapper.bradaza_free_handle(_ptr);
                // Zeroing the pointer makes a later Free do nothing, such as the finalizer's call
                // after an explicit Free.
                _ptr = IntPtr.Zero;
            }
        }
        ~Handle()
        {
            this.Free();
        }
    }
}
