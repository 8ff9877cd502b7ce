/*
 * Declares the native calls that read and write core preferences: texture compression and maximum
 * size, the temp directory, logging, packed-mesh support, networking level and retry count, and
 * e-commerce.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradaza.Core
{
	class Preferences
	{

        [DllImport("Bradaza")]
        public static extern bool bradaza_preferences_set_texture_compression(int preferred_texture_compression);

        [DllImport("Bradaza")]
	    public static extern int bradaza_preferences_get_texture_compression();

        [DllImport("Bradaza")]
        public static extern bool bradaza_preferences_set_texture_max_size(int size);

        [DllImport("Bradaza")]
        public static extern int bradaza_preferences_get_texture_max_size();

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_temp_dir([MarshalAs(UnmanagedType.LPStr)] string dir);

		/// <summary>
		/// path is returned as a native pointer with its length reported separately in length,
		/// rather than as a managed string.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_get_temp_dir(out IntPtr path, out int length);
		
		[DllImport("Bradaza")]
		public static extern int bradaza_preferences_get_log_level();

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_log_level(int log_level);

		/// <summary>
		/// bool parameters and returns here use default P/Invoke marshalling, a 4-byte Win32 BOOL,
		/// because none carries a MarshalAs attribute.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_log_stack_trace(bool enable);

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_log_path([MarshalAs(UnmanagedType.LPStr)] string path);

		/// <summary>
		/// Follows the same pointer-plus-length pattern as bradaza_preferences_get_temp_dir.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_get_log_path(out IntPtr path, out int length);

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_logging(bool enable);

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_get_logging();

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_logging_echo(bool enable);

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_get_logging_echo();

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_supports_packed_mesh(bool enable);

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_get_supports_packed_mesh();

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_networking_level(int network_level);

		[DllImport("Bradaza")]
		public static extern int bradaza_preferences_get_networking_retry_count();

		[DllImport("Bradaza")]
		public static extern bool bradaza_preferences_set_networking_retry_count(int count);

		/// <summary>
		/// Returns nothing, unlike every other setter in this class, so success cannot be checked
		/// from this call.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern void bradaza_preferences_set_ecommerce(bool enable);
	}
}
