/*
 * Starts and stops the native Bradaza library from a Unity app, and turns PrimitiveBase protobuf
 * messages into bytes and back across the native boundary. Initialize starts the library and its
 * logging through Wrapper. On mobile it then opens the default DB under persistent_dir and points
 * the native temp folder there. Last, it passes the detected texture format and maximum size to
 * Preferences. Shutdown only acts after a successful Initialize, and it clears the flag before
 * stopping the library. ResourceEntry and ConvertToPrimitiveBase parse PrimitiveBase messages and
 * log parse failures rather than throwing.
 */
using System.Runtime.InteropServices;
using System;

namespace Bradaza.Core
{
    /// <summary>
    /// Static bridge that starts and stops the native Bradaza library once per process and passes it
    /// the mobile storage and texture settings. All state is static, so there is one shared setup
    /// for the whole app.
    /// </summary>
    internal class UnityWrapper
    {
        /// <summary>
        /// Set only as the last step of Initialize and cleared first thing in Shutdown, so each
        /// method can ignore calls made in the wrong state.
        /// </summary>
        protected static bool _initialized = false;

        /// <summary>
        /// Assigned only on mobile platforms, so it stays null everywhere else.
        /// </summary>
        protected static DB _db_default;

        protected static string _persistent_dir;
        /// <summary>
        /// Falls back to Unity's persistentDataPath on first read when unset; assign it before
        /// Initialize to move the database and temp folder. Setting it to null or empty makes the
        /// next read fetch Unity's path again.
        /// </summary>
        public static string persistent_dir
        {
            get
            {
                if (string.IsNullOrEmpty(_persistent_dir))
                {
                    _persistent_dir = UnityEngine.Application.persistentDataPath;
                }
                return _persistent_dir;
            }
            set
            {
                _persistent_dir = value;
            }
        }

        /// <summary>
        /// A second call only logs a warning and returns. A failure from bradaza_init or from
        /// enabling logging is logged, but setup still continues and the wrapper is still marked
        /// initialized.
        /// </summary>
        public static void Initialize()
        {
            UnityEngine.Debug.Log("Bradaza.Core.UnityWrapper.Initialize");
            if (_initialized)
            {
                UnityEngine.Debug.LogWarning("Ignoring Initiliaze, already initialized");
                return;
            }

            if (!Wrapper.bradaza_init())
            {
                UnityEngine.Debug.LogError("Failed to initialize bradaza properly");
            }
            if (!Wrapper.bradaza_enable_logging())
            {
                UnityEngine.Debug.LogError("Failed to enable bradaza logging properly");
            }

            {
                // A throwaway GUID is made only to check that generation works; the value is never
                // kept.
                Guid g = Guid.NewGuid();
                if (g == Guid.Empty)
                {
                    UnityEngine.Debug.LogError("Failed to get a unique guid");
                }
            }
            if (UnityEngine.Application.isMobilePlatform)
            {
                // The database and the temp folder both sit under persistent_dir, e.g. a
                // persistent_dir of X gives X/Bradaza.db and X/temp; GetFullPath normalizes the
                // joined path.
                string db_path = System.IO.Path.GetFullPath(persistent_dir + "/Bradaza.db");
                Utils.ConsoleDebug.Log("Bradaza database path is: " + db_path);
                _db_default = new DB(db_path, "default");

                // Setup temp dir for mobile
                string temp_dir;
                temp_dir = System.IO.Path.GetFullPath(persistent_dir + "/temp");
                if (!System.IO.File.Exists(temp_dir))
                {
                    // CreateDirectory also makes any missing parent folders and does nothing if
                    // the folder already exists.
                    System.IO.Directory.CreateDirectory(temp_dir);
                }

                if (!Preferences.bradaza_preferences_set_temp_dir(temp_dir))
                {
                    UnityEngine.Debug.LogError("Failed to set Bradaza's temp dir to: " + temp_dir);
                }
                else
                {
                    UnityEngine.Debug.Log("Set Bradaza's temp directory to: " + temp_dir);
                }
            }

            // FeatureDetection is initialized before its preferences are read; both values are
            // cast to int for the native setters.
            Utils.FeatureDetection.Init();
            var prefTexFormat = Utils.FeatureDetection.GetPreferredTextureFormat();
            var prefTexMaxSize = Utils.FeatureDetection.GetPreferredTextureMaxSize();
            UnityEngine.Debug.Log("Setting preferred texture format: " + prefTexFormat + " size: " + prefTexMaxSize);

            Preferences.bradaza_preferences_set_texture_compression((int)prefTexFormat);
            Preferences.bradaza_preferences_set_texture_max_size((int)prefTexMaxSize);

            _initialized = true;
        }

        public static void Shutdown()
        {
            UnityEngine.Debug.Log("Bradaza.Core.UnityWrapper.Shutdown");

            if (!_initialized)
            {
                UnityEngine.Debug.LogWarning("Ignoring shutdown, not initialized yet");
                return;
            }

            // Clearing the flag before native shutdown makes a repeated Shutdown return early and
            // lets a later Initialize run the full setup again.
            _initialized = false;

            // This garbage collect process was put here to combat a MAJOR osx memory issue where once
            // shutdown the memory of our process would continue to balloon.
            // By force collecting garbage *before* bradaza_shutdown() is called, it appears that our
            // process balloons a bit while executing garbage collection, but  no longer balloons-unlimited
            // due to a memory leak
            System.GC.Collect();

            Wrapper.bradaza_shutdown();
        }

        public static bool IsInitialized()
        {
            return _initialized;
        }

        /// <summary>
        /// Only the pointer and ReferencePointer sizes are measured with Marshal.SizeOf; the rest
        /// are fixed constants, logged beside the native library's own printout for comparison.
        /// </summary>
        public static void DebugTypeSizes()
        {
            Wrapper.bradaza_print_type_sizes();
            int sizeOfPointer = Marshal.SizeOf(typeof(IntPtr));
            int sizeOfInt = 4;
            int sizeOfBool = 1;
            int sizeOfFloat = 4;
            int sizeOfDouble = 8;
            int sizeOfSizeT = 4;
            int sizeOfUInt64 = 8;
            int sizeOfUInt32 = 4;
            int sizeOfShort = 2;
            int sizeOfChar = 2;
            int sizeOfLong = 8;
            int sizeOfReferencePointer = Marshal.SizeOf(typeof(ReferencePointer));

            UnityEngine.Debug.Log("size of ptr: " + sizeOfPointer);
            UnityEngine.Debug.Log("size of bool: " + sizeOfBool);
            UnityEngine.Debug.Log("size of int: " + sizeOfInt);
            UnityEngine.Debug.Log("size of float: " + sizeOfFloat);
            UnityEngine.Debug.Log("size of double: " + sizeOfDouble);
            UnityEngine.Debug.Log("size of size_t: " + sizeOfSizeT);
            UnityEngine.Debug.Log("size of type_uint64: " + sizeOfUInt64);
            UnityEngine.Debug.Log("size of type_uint32: " + sizeOfUInt32);
            UnityEngine.Debug.Log("size of short: " + sizeOfShort);
            UnityEngine.Debug.Log("size of char: " + sizeOfChar);
            UnityEngine.Debug.Log("size of long: " + sizeOfLong);
            UnityEngine.Debug.Log("size of ReferencePointer: " + sizeOfReferencePointer);
        }

        public struct ResourceEntry
        {
            public WelsaDex.Primitives.PrimitiveBase sub_header;
            public byte[] body;
            /// <summary>
            /// CalculateSize gives the exact encoded length, so the CodedOutputStream over this
            /// fixed array is filled exactly by WriteTo.
            /// </summary>
            public byte[] SerializeSubHeader()
            {
                int len = sub_header.CalculateSize();
                byte[] data = new byte[len];
                Google.Protobuf.CodedOutputStream writer = new Google.Protobuf.CodedOutputStream(data);
                sub_header.WriteTo(writer);
                return data;
            }

            /// <summary>
            /// Copies sub_header_len bytes out of native memory before parsing, so the pointer only
            /// has to be valid for that many bytes during this call. It reads no field of the
            /// struct.
            /// </summary>
            public WelsaDex.Primitives.PrimitiveBase DeserializeSubHeader(IntPtr sub_header_ptr, uint sub_header_len)
            {
                byte[] subHeaderDest = new byte[sub_header_len];
                Marshal.Copy(sub_header_ptr, subHeaderDest, 0, (int)sub_header_len);
                var resultProtobufSubHeader = WelsaDex.Primitives.PrimitiveBase.Parser.ParseFrom(subHeaderDest);
                return resultProtobufSubHeader;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when parsing fails, so callers must check the result.
        /// For a TypeInitializationException the inner exception, which holds the real cause, is
        /// what gets logged.
        /// </summary>
        public static WelsaDex.Primitives.PrimitiveBase ConvertToPrimitiveBase(byte[] data)
		{
			WelsaDex.Primitives.PrimitiveBase primitiveBase = null;
			try
			{
				primitiveBase = WelsaDex.Primitives.PrimitiveBase.Parser.ParseFrom(data);
			} catch(TypeInitializationException typeInitException)
            {
				UnityEngine.Debug.LogError("Caught TypeInitializationException");
				UnityEngine.Debug.LogException(typeInitException.InnerException);
            }
            catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
			return primitiveBase;
		}

        /// <summary>
        /// One UInt32 field gives this struct a marshalled size of 4 bytes, the value
        /// DebugTypeSizes logs.
        /// </summary>
        public struct ReferencePointer
        {
            public UInt32 val;
        }

        /// <summary>
        /// Holds one UInt32, the same width as the task ids Wrapper's asynchronous calls return.
        /// </summary>
        public struct ReferenceTask
        {
            public UInt32 val;
        }
    }
}
