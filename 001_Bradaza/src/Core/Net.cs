/*
 * Declares the native networking entry points for accounts, closet sync, outfits, app data and
 * environment settings. Most operations run in two steps: a start call returns a uint task id, and
 * that id is passed to a matching status, count or data call. String arguments are marshalled as
 * null-terminated ANSI strings (LPStr). Results come back as native pointers with separate
 * lengths, which managed callers copy out.
 */
using System;
using System.Runtime.InteropServices;

namespace Bradaza.Core
{
	class Net
	{
		[DllImport("Bradaza")]
		public static extern uint bradaza_net_login(
			[MarshalAs(UnmanagedType.LPStr)] string email,
			[MarshalAs(UnmanagedType.LPStr)] string password);

		/// <summary>
		/// handle_len is passed by reference, so the native side both receives the caller's value
		/// and can write a new one; handle_ptr points into native memory and is not a managed
		/// string.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern int bradaza_net_login_status(
			uint task,
			ref int handle_len, out System.IntPtr handle_ptr);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_login_remote(
			[MarshalAs(UnmanagedType.LPStr)] string remoteType,
			[MarshalAs(UnmanagedType.LPStr)] string remoteId,
			[MarshalAs(UnmanagedType.LPStr)] string password);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_register(
			[MarshalAs(UnmanagedType.LPStr)] string email,
			[MarshalAs(UnmanagedType.LPStr)] string handle,
			[MarshalAs(UnmanagedType.LPStr)] string password);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_register_remote(
			[MarshalAs(UnmanagedType.LPStr)] string remoteType,
			[MarshalAs(UnmanagedType.LPStr)] string remoteId,
			[MarshalAs(UnmanagedType.LPStr)] string handle,
			[MarshalAs(UnmanagedType.LPStr)] string password);

		[DllImport("Bradaza")]
		public static extern int bradaza_net_register_status(uint task);

		/// <summary>
		/// Signs in with the remote identity, registering it first if needed, as one task; poll it
		/// with bradaza_net_login_register_status.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern uint bradaza_net_login_register_remote(
			[MarshalAs(UnmanagedType.LPStr)] string remoteType,
			[MarshalAs(UnmanagedType.LPStr)] string remoteId,
			[MarshalAs(UnmanagedType.LPStr)] string handle,
			[MarshalAs(UnmanagedType.LPStr)] string password);

		[DllImport("Bradaza")]
		public static extern int bradaza_net_login_register_status(uint task);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_forgot_pass(
			[MarshalAs(UnmanagedType.LPStr)] string email);

		[DllImport("Bradaza")]
		public static extern int bradaza_net_forgot_pass_status(uint task);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_ping();

		[DllImport("Bradaza")]
		public static extern int bradaza_net_ping_status(uint task);
		
		[DllImport("Bradaza")]
		public static extern uint bradaza_net_closet();

		/// <summary>
		/// current and total point at two 64-bit counters that the native side writes progress to
		/// while the closet sync runs, after this call returns; they must stay in place until the task
		/// ends (unmanaged memory such as Marshal.AllocHGlobal).
		/// </summary>
		[DllImport("Bradaza")]
		public static extern uint bradaza_net_closet_with_progress(IntPtr current, IntPtr total);

	    /// <summary>
	    /// If the native side keeps function_ptr and calls it after this call returns, the delegate
	    /// it was made from must stay referenced on the managed side, or the garbage collector may
	    /// reclaim it.
	    /// </summary>
	    [DllImport("Bradaza")]
        public static extern uint bradaza_net_closet_callback(IntPtr function_ptr);
		
		/// <summary>
		/// Count calls come first, and the caller sizes the IntPtr[] passed to the matching guids
		/// call to guid_count; the updated and new variants below follow the same pairing.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern int bradaza_net_closet_count(
			uint task,
			out int guid_count);

		/// <summary>
		/// IntPtr[] is a blittable array, so it is pinned for the call and the pointers the native
		/// side writes land directly in the caller's array.
		/// </summary>
		[DllImport("Bradaza")]
        public static extern int bradaza_net_closet_guids(
			uint task,
			IntPtr[] guids);

        [DllImport("Bradaza")]
        public static extern int bradaza_net_closet_count_updated(
			uint task,
			out int guid_count);

        [DllImport("Bradaza")]
        public static extern int bradaza_net_closet_guids_updated(
			uint task,
			IntPtr[] guids);

        [DllImport("Bradaza")]
        public static extern int bradaza_net_closet_count_new(
			uint task,
			out int guid_count);

        [DllImport("Bradaza")]
        public static extern int bradaza_net_closet_guids_new(
			uint task,
			IntPtr[] guids);

		/// <summary>
		/// def is sent as raw bytes with def_len giving how many to read; the marshaller does not
		/// pass the array length on its own. data_len in bradaza_net_appdata_save plays the same
		/// role.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern uint bradaza_net_outfit_update(
			[MarshalAs(UnmanagedType.LPStr)] string id,
			[MarshalAs(UnmanagedType.LPStr)] string name,
            byte[] def,
            int def_len);

		/// <summary>
		/// id is a native pointer written back by the call, not a managed string.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern int bradaza_net_outfit_update_status(
			uint task,
			ref IntPtr id);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_app_outfit_list();

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_outfit_list();

		[DllImport("Bradaza")]
		public static extern int bradaza_net_outfit_list_count(
			uint task,
			out int outfit_count);

		/// <summary>
		/// All four arrays must be sized to the count from bradaza_net_outfit_list_count; entry i
		/// in each array belongs to the same outfit.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern int bradaza_net_outfit_list_contents(
			uint task,
			IntPtr[] ids,
			IntPtr[] names,
            IntPtr[] defs,
            int[] def_lens);

        [DllImport("Bradaza")]
		public static extern uint bradaza_net_outfit_delete(
			[MarshalAs(UnmanagedType.LPStr)] string id);

		[DllImport("Bradaza")]
		public static extern int bradaza_net_outfit_delete_status(uint task);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_appdata_save(
			byte[] data,
			int data_len);

		[DllImport("Bradaza")]
		public static extern int bradaza_net_appdata_status(
			uint task);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_appdata_load();

		[DllImport("Bradaza")]
		public static extern int bradaza_net_appdata_size(
			uint task,
			out int data_len);

		/// <summary>
		/// The data comes back as a native pointer; call bradaza_net_appdata_size first to learn
		/// its length, and copy that many bytes.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern int bradaza_net_appdata_data(
			uint task,
			out IntPtr data);

		/// <summary>
		/// The bool return uses default P/Invoke marshalling as a 4-byte Win32 BOOL, as does every
		/// bool-returning declaration in this class.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern bool bradaza_net_get_app_id(ref IntPtr app_id, ref long len);

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_get_base_url(ref IntPtr base_url);

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_set_environment_production();

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_set_environment_development();

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_set_environment_prototype();

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_set_environment_custom([MarshalAs(UnmanagedType.LPStr)] string uri);

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_set_company_guid([MarshalAs(UnmanagedType.LPStr)] string guid);

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_get_company_guid(ref IntPtr company_guid, ref long len);

		[DllImport("Bradaza")]
		public static extern uint bradaza_net_get_app_guids();

		/// <summary>
		/// len, guids and names are all written back by reference; guids and names are native
		/// pointers.
		/// </summary>
		[DllImport("Bradaza")]
		public static extern int bradaza_net_get_app_guids_data(uint task, ref long len, ref IntPtr guids, ref IntPtr names);

		[DllImport("Bradaza")]
		public static extern bool bradaza_net_get_cookie(ref IntPtr cookie_name, ref IntPtr cookie_value);

		/// <summary>
		/// Members have no explicit values, so they are numbered from 0 in declaration order;
		/// inserting or reordering one shifts every later value wherever the number is stored or
		/// crosses into native code.
		/// </summary>
		public enum Type
		{
			SetApp,
			GetAppInfo,
			GetCategoryFull,
			GetCategoryDetail,
			GetProductSlab,
			GetProductDetail,
			GetProductsByAssets,
			GetAssetsByProducts,
			GetBillingList,
			AddBilling,
			RemoveBilling,
			SetDefaultBilling,
			GetCurrencyBalance,
			GetCart,
			SetupCart,
			AddToCart,
			ClearCart,
			RemoveFromCart,
			UpdateCart,
            CheckOutInit,
			CheckOut,
			CheckOutSuccess,
			GetSlabsByProductId,
			GetSlabsByCategoryId,
			GetPurchasedProducts,
			Track,
            GetProductsByCategoryId,
			LogOut,
			RestoreSession,
			WhoAmI,
		}
	}
}
