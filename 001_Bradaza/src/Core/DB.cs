/*
 * Declares the native Bradaza database entry points and a small wrapper that sets the default
 * database path when it is constructed.
 */
using System;
using System.Runtime.InteropServices;
using Bradaza.Core;

namespace Bradaza.Core
{
    internal class DB
    {
        protected string _path;
        protected string _key;
        
        protected UnityWrapper.ReferenceTask _ref;
        

        [DllImport("Bradaza")]
        public static extern int bradaza_db_set_default_path(string path);

        [DllImport("Bradaza")]
        public static extern int bradaza_db_clear_all_records();

        [DllImport("Bradaza")]
        public static extern bool bradaza_db_get_default_path(out IntPtr path, out int length);

        /// <summary>
        /// A null path leaves the native default path as it is; the native result code is not
        /// checked.
        /// </summary>
        public DB(string path = null, string key = null)
        {
            if (path != null)
            {
                bradaza_db_set_default_path(path);
            }
        
            _key = key;
            _path = path;
        }
    }

}
