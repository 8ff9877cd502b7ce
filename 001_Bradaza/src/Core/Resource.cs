/*
 * Wraps a resource store that is reached through a handle in _ref.val and opened at _path with
 * Create, CreateWithData or Open. Every other call passes that handle to the Wrapper functions, so
 * one of those three must succeed first. Entries are keyed by string id, and each has a protobuf
 * PrimitiveBase sub header and a byte body. Batch writes concatenate all sub headers and bodies
 * into single byte arrays and pass per-entry size arrays alongside them. Reads copy returned
 * pointers into managed arrays with Marshal.Copy before parsing, and Close or the finalizer
 * releases the handle.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using Google.Protobuf;
using WelsaDex.Primitives;

namespace Bradaza.Core{

    internal class Resource{
        /// <summary>
        /// A value of 0 means no handle is held, and Close acts only when the value is positive.
        /// </summary>
        protected UnityWrapper.ReferencePointer _ref;
        protected string _path;
        /// <summary>
        /// Filled by the wrapper call in GetRecordCount.
        /// </summary>
        protected int _resource_count;
        public Resource(string path = null){
            _path = path;
        }

        public string path{
            get{ return _path; }
            set{ _path = value; }
        }

        public int GetRecordCount(){
            Wrapper.bradaza_resource_get_meta(_ref.val,ref _resource_count);            
            return _resource_count;
        }

        /// <summary>
        /// ptr_sub_header_lengths_start points at count ints, and ptr_sub_headers_start points at
        /// count pointers, each to a buffer of the matching length. With count 2 and lengths [10,
        /// 4], 10 bytes are read from the first pointer and 4 from the second. Each buffer is
        /// parsed and appended, and entries already in pbs are kept.
        /// </summary>
        public static void ParsePrimitiveBases(List<PrimitiveBase> pbs, int count, IntPtr ptr_sub_header_lengths_start, IntPtr ptr_sub_headers_start){
            var pointers = new IntPtr[count];            
            var sub_headers = new List<byte[]>();
            var sub_header_lengths = new int[count];
            Marshal.Copy(ptr_sub_header_lengths_start,sub_header_lengths,0,count);
            Marshal.Copy(ptr_sub_headers_start,pointers,0,count);                        
            for(var i = 0; i < count; i++){
                sub_headers.Add(new byte[sub_header_lengths[i]]);
                Marshal.Copy(pointers[i],sub_headers[i],0,sub_header_lengths[i]);
                var pb = PrimitiveBase.Parser.ParseFrom(sub_headers[i]);
                pbs.Add(pb);
            } 
        }

        public List<PrimitiveBase> GetPrimitiveBases(){            
            var count = 0;            
            IntPtr ptr_sub_headers_start = new IntPtr();
            IntPtr ptr_sub_header_lengths_start = new IntPtr();            
            List<PrimitiveBase> pbs = new List<PrimitiveBase>();
            Wrapper.bradaza_resource_get_sub_headers(_ref.val,ref count,out ptr_sub_headers_start,ref ptr_sub_header_lengths_start);
            UnityEngine.Debug.Log("Count is: " + count);
            // A count of zero or less returns an empty list without reading either pointer.
            if(count<=0) return pbs;
            ParsePrimitiveBases(pbs,count,ptr_sub_header_lengths_start,ptr_sub_headers_start);
            return pbs;
        }

        public bool Create(){            
            var resource = Wrapper.bradaza_resource_create(_path);
            // The handle is stored even when it is 0, so a failed Create leaves the object holding
            // no handle.
            _ref.val = resource;
            if(resource == 0)
                UnityEngine.Debug.LogError("Failed to create resource");
            return resource != 0;
        }

        public bool CreateWithData(List<UnityWrapper.ResourceEntry> re){
            // clean the list
            var all_keys = new HashSet<string>();
            // Walking backwards keeps the last occurrence of each id and lets RemoveAt run without
            // shifting indexes that are still to be visited. Ids [a, b, a] become [b, a], because
            // index 0 is removed. The caller's list is changed in place.
            for(int i = re.Count -1; i >=0; i--){
                var entry = re[i];
                if(all_keys.Contains(entry.sub_header.Id)){
                    UnityEngine.Debug.LogWarning("Found duplicate resource entry: " + i + " id: " + entry.sub_header.Id);
                    re.RemoveAt(i);
                    continue;                    
                }
                all_keys.Add(entry.sub_header.Id);
            }
            var sub_headers = new List<byte>();
            var bodies = new List<byte>();
            var sub_size = new List<uint>();
            var body_size = new List<uint>();
            var ids = new List<string>();
            uint total_body_size=0;
            uint total_sub_header_size=0;
            // Entry i's bytes start at the sum of the earlier entries' sizes. With body sizes [3,
            // 5], entry 1's body starts at byte 3 of the bodies array.
            for(int i = 0 ; i< re.Count; i++){
                var sub_header = re[i].sub_header.ToByteArray();                
                var body = re[i].body;
                var b_size = (uint)body.Length;
                var sh_size = (uint)sub_header.Length;                
                ids.Add(re[i].sub_header.Id);
                sub_headers.AddRange(sub_header);
                bodies.AddRange(re[i].body);
                sub_size.Add(sh_size);
                body_size.Add(b_size);
                total_body_size+=b_size;
                total_sub_header_size+=sh_size;
            }
            // ids, sizes and byte arrays are all in the order of the cleaned list, so the i-th
            // size belongs to the i-th id.
            var resource = Wrapper.bradaza_resource_create_with_data(_path,ids.Count,ids.ToArray(),bodies.ToArray(),body_size.ToArray(),sub_headers.ToArray(),sub_size.ToArray());
            _ref.val = resource;
            if(resource == 0){                
                UnityEngine.Debug.LogWarning("Got bad result in resource_create_with_data for path: " + _path + " with keys count: " + ids.Count );
            }

            return resource != 0;
        }

        /// <summary>
        /// Returns true only for a nonzero handle, and logs nothing on failure.
        /// </summary>
        public bool Open(){
            var resource = Wrapper.bradaza_resource_open(_path);
            _ref.val = resource;
            return resource != 0;
        }

        public void Close(){
            if(_ref.val > 0){
                Wrapper.bradaza_resource_close(_ref.val);
                // Zeroing the handle makes later Close calls, including the one from the
                // finalizer, do nothing.
                _ref.val = 0;
            }
        }

        public void Debug(){
            UnityEngine.Debug.Log("Resource Debug: " + _path);
            Wrapper.bradaza_resource_debug(_ref.val);
        }

        /// <summary>
        /// Releases the handle when the object is collected without an explicit Close.
        /// </summary>
        ~Resource(){            
            Close();            
        }

        /// <summary>
        /// On failure, the returned entry has neither sub_header nor body set.
        /// </summary>
        public UnityWrapper.ResourceEntry Fetch(string key){
            var re = new UnityWrapper.ResourceEntry();
            var ptr_sub_header = new IntPtr();
            var ptr_body = new IntPtr();
            var sub_header_length = (uint)0;
            var body_length = (uint)0;            
            // The wrapper fills in both pointers and both lengths, and those are copied below.
            var result = Wrapper.bradaza_resource_fetch(_ref.val,key,ref ptr_sub_header, ref sub_header_length, ref ptr_body, ref body_length);
            if(!result){
                UnityEngine.Debug.LogError("Unable to fetch: "+ key);
                return re;
            }
            // The sub header is copied and parsed into the entry, then the body is copied.
            var sub_header_bytes = new byte[sub_header_length];
            Marshal.Copy(ptr_sub_header,sub_header_bytes,0,(int)sub_header_length);
            re.sub_header = PrimitiveBase.Parser.ParseFrom(sub_header_bytes);
            re.body = new byte[body_length];
            Marshal.Copy(ptr_body,re.body,0,(int)body_length);            
            return re;
        }

        public bool Upsert(string key, UnityWrapper.ResourceEntry re){
            // The sub header is serialized through SerializeSubHeader here, while the batch
            // overload uses sub_header.ToByteArray. The key is passed as given rather than taken
            // from the sub header.
            var bytes = re.SerializeSubHeader();
            var body_size = (uint)re.body.Length;
            var sub_header_size = (uint)bytes.Length;
            // Throws when no handle is held, after logging the error.
            if(_ref.val == 0){
                UnityEngine.Debug.LogError("Invalid reference to resource");
                throw new Exception("Invalid reference to resource");
            }
            var result = Wrapper.bradaza_resource_upsert(_ref.val, key, re.body, body_size, bytes, sub_header_size);
            return result;
        }

        /// <summary>
        /// Keys come from each sub header's Id, and the packing follows the same layout as
        /// CreateWithData. Duplicate ids are not filtered here.
        /// </summary>
        public bool Upsert(List<UnityWrapper.ResourceEntry> re){
            var sub_headers = new List<byte>();
            var bodies = new List<byte>();
            var sub_size = new List<uint>();
            var body_size = new List<uint>();
            var keys = new List<string>();
            uint total_body_size=0;            
            uint total_sub_header_size=0;
            uint body_size2 = 0;
            uint sub_size2 = 0;
            for(int i = 0 ; i< re.Count; i++){
                var sub_header = re[i].sub_header.ToByteArray();                
                var body = re[i].body;
                body_size2 = (uint)body.Length;
                sub_size2 = (uint)sub_header.Length;                
                keys.Add(re[i].sub_header.Id);
                sub_headers.AddRange(sub_header);
                bodies.AddRange(re[i].body);
                sub_size.Add(sub_size2);
                body_size.Add(body_size2);
                total_body_size+=body_size2;
                total_sub_header_size+=sub_size2;
            }
            var result = Wrapper.bradaza_resource_upsert_multiple(_ref.val,keys.Count,keys.ToArray(),bodies.ToArray(),body_size.ToArray(),sub_headers.ToArray(),sub_size.ToArray());
            return result;
        }

    } //class Resource

} //namespace Bradaza.Core
