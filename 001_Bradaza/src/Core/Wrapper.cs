/*
 * Declares the native entry points of the Bradaza library for startup, assets, resources, avatars,
 * projection, decimation, mesh work, networking and hashing. All use the same library name, the
 * default calling convention and ANSI string marshalling. Results usually come back as native
 * pointers with lengths, which managed code copies out itself, as UnityWrapper does with
 * Marshal.Copy. Resource calls work on a UInt32 resource id from create or open rather than on
 * task ids.
 */
using System.Runtime.InteropServices;
using System;

namespace Bradaza.Core
{
    /// <summary>
    /// P/Invoke declarations for the native Bradaza library, with default marshalling. Most
    /// operations are asynchronous. A call returns a UInt32 task id, and the matching *_data,
    /// *_status or *_result call is then polled with that id, returning an Int32 status.
    /// </summary>
    internal class Wrapper
    {
        /// <summary>
        /// The name has no extension, so the runtime looks for the platform's own library file,
        /// such as Bradaza.dll or libBradaza.so. With default marshalling a bool return is read as
        /// a 4-byte BOOL, nonzero meaning true.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern bool bradaza_init();

        [DllImport("Bradaza")]
        public static extern bool bradaza_shutdown();

        [DllImport("Bradaza")]
        public static extern bool bradaza_enable_logging();

        /// <summary>
        /// A delegate handed to native code through Marshal.GetFunctionPointerForDelegate must stay
        /// referenced from managed code while native code may still call it, or the garbage
        /// collector can reclaim it.
        /// </summary>
        public delegate void PROGRESS_CALLBACK(ulong current, ulong total);

        // Utility
        [DllImport("Bradaza")]
        public static extern void bradaza_print_type_sizes();

        /// <summary>
        /// All three numbers are written through ref, so the caller passes initialized variables
        /// and reads them after the call.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern void bradaza_version(ref UInt32 major, ref UInt32 minor, ref UInt32 patch);

        [DllImport("Bradaza")]
        public static extern int bradaza_free_handle(IntPtr handle);

        // Example function
        [DllImport("Bradaza")]
        public static extern int bradaza_add(int a, int b);

        [DllImport("Bradaza")]
        public static extern void bradaza_fetch_morph_from_resource(string path, string key, ref IntPtr data, ref IntPtr mm);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_next_event();

        /// <summary>
        /// ms is a timeout in milliseconds.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_next_event_wait(int ms);

        /// <summary>
        /// Blocks with no timeout. bradaza_event_wake_all is what releases the waiting threads.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_next_event_forever();

        [DllImport("Bradaza")]
        public static extern void bradaza_event_wake_all();

        /// <summary>
        /// Managed byte arrays are pinned only for the length of the call, so native code must copy
        /// body and sub_header before returning; the lengths travel separately and should equal the
        /// array lengths.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_upsert(string key, byte[] body, UInt32 body_len, byte[] sub_header, UInt32 sub_header_len);

        /// <summary>
        /// Each string in guids goes over as a null-terminated ANSI string for this call only;
        /// guid_count tells native code how many to read, so it should equal guids.Length.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_fetch(Int32 guid_count, string[] guids);

        /// <summary>
        /// current and total point at two 64-bit counters that native code writes to after the call
        /// returns; they must stay in place until the task ends (unmanaged memory such as
        /// Marshal.AllocHGlobal).
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_fetch_with_progress(Int32 guid_count, string[] guids,
            IntPtr current, IntPtr total);

        /// <summary>
        /// The callback goes in as a raw function pointer, so its signature is not checked here;
        /// the delegate behind it must stay alive until the task ends.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_fetch_with_progress_callback(Int32 guid_count, string[] guids, IntPtr callback);

        /// <summary>
        /// All four results are native pointers rather than managed arrays; the data stays in
        /// native memory and has to be read out with Marshal.ReadIntPtr, Marshal.Copy or similar.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_fetch_data(UInt32 task_id,
            out IntPtr sub_header_lens, out IntPtr ptr_sub_headers, out IntPtr body_lens, out IntPtr body_data);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_download(Int32 guid_count, string[] guids);

        /// <summary>
        /// current and total point at two 64-bit counters that native code writes to after the call
        /// returns; they must stay in place until the task ends (unmanaged memory such as
        /// Marshal.AllocHGlobal).
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_download_with_progress(Int32 guid_count, string[] guids,
            IntPtr current, IntPtr total);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_download_with_progress_callback(Int32 guid_count, string[] guids, IntPtr callback);

        /// <summary>
        /// Returns a status and hands the results back through one native pointer rather than a
        /// managed array.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_download_data(UInt32 task_id,
            out IntPtr statuses);

        /// <summary>
        /// The include_meta default is compiled into each caller, so leaving it out sends true.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_uninstall(string guid, bool include_meta = true);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_uninstall_status(UInt32 task_id);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_header_fetch(Int32 guid_count, string[] guid);

        /// <summary>
        /// header_count arrives through an out Int32 alongside the status, ready for reading the
        /// pointers from the matching fetch_data call.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_header_status(UInt32 task_id, out Int32 header_count);

        /// <summary>
        /// An out IntPtr[] cannot take a native array of unknown length through default
        /// marshalling, so both arrays come back as plain pointers, as in the all-header variant.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_header_fetch_data(UInt32 task_id,
            out IntPtr sub_header_lens, out IntPtr ptr_sub_headers);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_all_header_fetch();

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_all_header_status(UInt32 task_id, out Int32 header_count);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_all_header_fetch_data(UInt32 task_id,
            out IntPtr sub_header_lens, out IntPtr ptr_sub_headers);

        /// <summary>
        /// Returns a UInt32 that the other bradaza_resource_* calls take as their resource
        /// argument, including bradaza_resource_close.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_resource_create(string path);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_resource_open(string path);

        [DllImport("Bradaza")]
        public static extern void bradaza_resource_close(UInt32 resource);

        [DllImport("Bradaza")]
        public static extern void bradaza_resource_debug(UInt32 resource);

        /// <summary>
        /// count is passed by ref, so native code sees the caller's value and may overwrite it.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern void bradaza_resource_get_meta(UInt32 resource, ref int count);

        /// <summary>
        /// count and ptr_sub_headers are ref, so the caller's values go in and may be replaced,
        /// while ptr_sub_headers_len is out only.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern bool bradaza_resource_get_sub_headers(UInt32 resource, ref int count, out IntPtr ptr_sub_headers_len, ref IntPtr ptr_sub_headers);

        [DllImport("Bradaza")]
        public static extern bool bradaza_resource_fetch(UInt32 resource, string key,
            ref IntPtr sub_header, ref UInt32 sub_head_len, ref IntPtr body, ref UInt32 body_len);

        [DllImport("Bradaza")]
        public static extern bool bradaza_resource_upsert(UInt32 resource, string key,
            byte[] body, UInt32 body_len, byte[] sub_header, UInt32 sub_header_len);
        
        /// <summary>
        /// body and sub_header are each one flat byte array while their lengths come as one UInt32
        /// per key, so the entries are laid end to end and split by those lengths; e.g. bodies of 3
        /// and 5 bytes form an 8-byte body with body_len {3, 5}. count should match key.Length and
        /// both length arrays.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern bool bradaza_resource_upsert_multiple(UInt32 resource, int count, string[] key,
            byte[] body, UInt32[] body_len, byte[] sub_header, UInt32[] sub_header_len);
        
        /// <summary>
        /// Uses the same flat-buffer layout as bradaza_resource_upsert_multiple, creates the
        /// resource at path and returns a UInt32 like bradaza_resource_create.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_resource_create_with_data(string path, int count, string[] key,
            byte[] bytes, UInt32[] bytes_len, byte[] sub_header, UInt32[] sub_header_len);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_resource_import(string path);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_resource_import_status(UInt32 task_id, out Int32 resource_count);

        /// <summary>
        /// Both results are native pointers that managed code reads itself.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_resource_import_data(UInt32 task,
            out IntPtr header_len, out IntPtr header);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_info_get(string guid);

        /// <summary>
        /// name and thumb are native pointers paired with byte counts, e.g. a name_len of 12 means
        /// copy 12 bytes starting at name. is_installed uses default bool marshalling, a 4-byte
        /// BOOL.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_info_data(UInt32 task,
            out IntPtr name, out Int32 name_len, out IntPtr thumb, out Int32 thumb_len, out bool is_installed
            , out Int32 schematic_type);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_info_compat(UInt32 task,
            out IntPtr compat_data, out Int32 compat_len);

        // Notify Asset Install - Only install assets that were installed in Versioner
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_notify_asset_install();

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_notify_asset_install_data(UInt32 task);

        // Asset Sync - Sync with our current metadata on disk
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_sync(bool install_missing);

        /// <summary>
        /// current and total point at two 64-bit counters that native code writes to after the call
        /// returns; they must stay in place until the task ends (unmanaged memory such as
        /// Marshal.AllocHGlobal).
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_sync_with_progress(bool install_missing, IntPtr current, IntPtr total);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_sync_with_progress_callback(bool install_missing, IntPtr function_ptr);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_sync_data(UInt32 task);

        /// <summary>
        /// A raw IntPtr is not pinned by the marshaller, so data must point at data_length bytes
        /// that stay valid for the call, such as pinned or unmanaged memory.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_asset_search(IntPtr data, UInt32 data_length);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_asset_search_result(UInt32 task_id, out IntPtr data, out Int32 data_length);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_projection_generate_morphable(
            string mesh_source_id, string morphable_source_id,
            string mesh_target_id, string mesh_source_mask_weights_id, bool refresh);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_projection_generate_morphable_data(UInt32 task_id,
            out UInt64 morphable_length, out IntPtr morphable_data);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_projection_paired_morphable(string mesh_target_id,
            string morphable_paired_id);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_projection_paired_morphable_data(UInt32 task_id,
            out UInt64 morphable_length, out IntPtr morphable_data);

        /// <summary>
        /// Unlike the asset calls, each array here comes before its count; mesh_guid_count and
        /// tags_count should equal mesh_guids.Length and tags.Length.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_projection_find_paired_morphables(
            string[] mesh_guids, Int32 mesh_guid_count,
            string[] tags, Int32 tags_count);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_projection_find_paired_morphables_count(UInt32 task,
            out Int32 morphable_count);

        /// <summary>
        /// primitives and lengths are caller-allocated arrays marked [In, Out], so native code
        /// fills them in place; size both from morphable_count, e.g. a count of 3 needs IntPtr[3]
        /// and Int32[3].
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_projection_find_paired_morphables_data(UInt32 task_id,
            [In, Out] IntPtr[] primitives,
            [In, Out] Int32[] lengths);

        // Projection cache

        [DllImport("Bradaza")]
        public static extern bool bradaza_projection_cache_clear();

        // Decimation

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_decimation_generate_mesh(string source_mesh_guid, string decimated_guid,
            UInt64 decimation_options_length, IntPtr decimation_options_data, bool save);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_decimation_generate_mesh_data(UInt32 task_id,
            out UInt64 mesh_length, out IntPtr mesh_data);

        [DllImport("Bradaza")]
        public static extern bool bradaza_task_free(UInt32 task_id);

        // Avatars - See avatars_c.h for details
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_avatars_fetch_available(bool refresh);

        /// <summary>
        /// length is filled by native code. Size the arrays for bradaza_avatars_fetch_available_data
        /// from it.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_fetch_available_count(UInt32 task, ref int length);

        /// <summary>
        /// Same [In, Out] pattern as bradaza_projection_find_paired_morphables_data: native code
        /// writes one pointer and one length per entry into arrays the caller allocated.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_fetch_available_data(UInt32 task,
            [In, Out] IntPtr[] primitives,
            [In, Out] Int32[] lengths);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_avatars_recipe_fetch(string id,
             string id_type);

        /// <summary>
        /// length is ref, so set it before the call; native code may overwrite it with the size of
        /// the data behind schematic.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_recipe_fetch_global_data(UInt32 task, out IntPtr schematic, ref int length);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_recipe_fetch_app_data(UInt32 task, out IntPtr schematic, ref int length);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_avatars_schematic_fetch(string guid);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_schematic_fetch_data(UInt32 task, out IntPtr schematic, ref int length);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_avatars_set_selected_avatar(string avatar_id);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_set_selected_avatar_data(UInt32 task);

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_avatars_get_selected_avatar(bool refresh);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_avatars_get_selected_avatar_data(UInt32 task, out IntPtr avatar_id, ref int length);

        // Mesh

        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_mesh_hash(byte[] primitive_mesh, UInt32 len, bool hash_verts, bool hash_norms, bool hash_uvs, bool hash_tangents, bool hash_colors);

        /// <summary>
        /// Returns an Int32 status and hands back its result through an out IntPtr handle, not a
        /// managed buffer.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_mesh_pack(IntPtr primitive_mesh_src, UInt32 src_len, out IntPtr handle_primitive_mesh_dst);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_mesh_unpack(IntPtr primitive_mesh_src, UInt32 src_len, out IntPtr handle_primitive_mesh_dst);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_mesh_prepare(IntPtr primitive_mesh_src, UInt32 primitive_mesh_src_len, out IntPtr handle_primitive_mesh_dst);

        // Net
        [DllImport("Bradaza")]
        public static extern UInt32 bradaza_net_request(Int32 type, System.IntPtr data, UInt32 data_length);

        [DllImport("Bradaza")]
        public static extern Int32 bradaza_net_response(UInt32 task_id, Int32 type, out IntPtr data, out int data_length);

        /// <summary>
        /// This call returns at once: the hash is written to the out UInt64, and since length is a
        /// ulong, data.Length must be cast to ulong.
        /// </summary>
        [DllImport("Bradaza")]
        public static extern Int32 bradaza_hash_xxhash(byte[] data, ulong length, out UInt64 hash);

    }
}
