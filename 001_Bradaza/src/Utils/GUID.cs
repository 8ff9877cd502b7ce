/*
 * Holds small data types used around assets, plus a helper for a remote GUID service. AssetRecord
 * and MorphRecord pair identifiers with a schematic type or a morph value, BlendshapeStruct keeps
 * per-vertex arrays, and GUID wraps System.Guid. GUIDHelper builds request URLs from its static
 * scheme, host and port and sends blocking HttpWebRequest calls. It decodes each JSON reply with
 * JsonUtility into its serializable structs and passes the result to an optional callback on the
 * calling thread. It also produces MD5 hex digests.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;
using WelsaDex.Primitives;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

namespace Bradaza.Utils
{
    internal class AssetRecord
    {
        public string hash;
        public string guid;
        public SchematicType primtyp;

        public AssetRecord(string _hash, string _guid, SchematicType _typ)
        {
            hash = _hash;
            guid = _guid;
            primtyp = _typ;
        }
    }

    internal class MorphRecord
    {
        public string AssetBradazaId;
        public string mcs_guid;
        public float value;
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned separately.
        /// </summary>
        public Asset.OnSetMorphComplete morphAddedCallback;

        public MorphRecord(string _bradazaId, string _guid, float _val)
        {
            AssetBradazaId = _bradazaId;
            mcs_guid = _guid;
            value = _val;
        }
    }

    public struct BlendshapeStruct
    {
        public Vector3[] verts;
        public Vector3[] normals;
        public Vector3[] tans;

        /// <summary>
        /// Replaces all three arrays with new ones of length i, dropping earlier data; a negative i
        /// throws OverflowException.
        /// </summary>
        public void InitLen(int i)
        {
            verts = new Vector3[i];
            normals = new Vector3[i];
            tans = new Vector3[i];
        }
    }

    /// <summary>
    /// Writes to the console; LogException drops the stack trace. Not named Debug, so that
    /// UnityEngine.Debug is what `Debug.` reaches.
    /// </summary>
    internal static class ConsoleDebug
    {
        internal static void Log(object obj)
        {
            System.Console.WriteLine(obj);
        }
        
        internal static void LogException(Exception exception)
        {
            System.Console.WriteLine(exception.Message);
        }
    }
    
    

    internal class GUID
    {
        private System.Guid _guid;

        internal GUID()
        {
            this._guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// System.Guid rejects unparseable text with FormatException and null with
        /// ArgumentNullException.
        /// </summary>
        internal GUID(string str)
        {
            this._guid = new System.Guid(str);
        }

        public override string ToString()
        {
            // Uses the default Guid format: 32 lowercase hex digits in hyphen-separated groups of
            // 8-4-4-4-12.
            return this._guid.ToString();
        }
    }

    class GUIDHelper
    {
        /// <summary>
        /// Joined into the base of every URL that Search and Upsert build.
        /// </summary>
        protected static string method = "http";
        protected static string host = "10.10.10.27";
        protected static int port = 8080;

        /// <summary>
        /// [Serializable] lets JsonUtility map JSON fields onto these public fields by name. Fields
        /// missing from the reply keep their default values.
        /// </summary>
        [Serializable]
        public struct SearchResult
        {
            public string category;
            public string category_id;
            public string id;
            public string name;
            public string data;
            public string signature;
            public string host;
            public string created;
            public string modified;
            public string parent_id;
            public string package_id;

        };

        [Serializable]
        public struct SearchResults
        {
            public int total_records;
            public int cursor;
            public int limit;
            /// <summary>
            /// Overwritten from the HTTP status after parsing, so any value in the JSON body is
            /// lost.
            /// </summary>
            public int status_code;
            public SearchResult[] records;
        }

        [Serializable]
        public struct UpsertRecord
        {
            public string category;
            public string id;
            public string name;
            public string data;
            public string signature;
            public string parent_id;
            public string package_id;
        };

        [Serializable]
        public struct UpsertRecordResult
        {
            /// <summary>
            /// Comes from the HTTP status, while record comes from the response body.
            /// </summary>
            public int status_code;
            public UpsertRecord record;
        }

        public delegate void OnSearchComplete(SearchResults results);

        public delegate void OnUpsertComplete(UpsertRecordResult results);


        /// <summary>
        /// The query goes into the URL escaped. It sends an empty body with PUT. Only UnityException is caught, so network
        /// errors from WebException reach the caller; the callback runs synchronously and only when
        /// the request succeeds.
        /// </summary>
        public static void Search(string query, int cursor = 0, OnSearchComplete callback = null)
        {
            // For example, query "a b" with cursor 20 ends the URL with
            // search?query=a%20b&cursor=20. A null query makes EscapeDataString throw before any
            // request is made.
            string adr = method + "://" + host + ":" + port + "/GUID/search?query=" + Uri.EscapeDataString(query) + "&cursor=" + cursor;
            var request = (HttpWebRequest) WebRequest.Create(adr);
            request.Method = "PUT";
            request.ContentType = "application/json";
            string str = "";
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(str);
            request.ContentLength = requestBytes.LongLength;
            // Opening and writing the request stream happens before the try block, so errors here
            // are not caught either.
            request.GetRequestStream().Write(requestBytes, 0, requestBytes.Length);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    StreamReader stream = new StreamReader(response.GetResponseStream());
                    string content = stream.ReadToEnd();
                    // The body is parsed first and status_code is set afterwards, so the HTTP
                    // status wins.
                    SearchResults results = JsonUtility.FromJson<SearchResults>(content);
                    results.status_code = (int) response.StatusCode;
                    if (callback != null)
                    {
                        callback(results);
                    }
                }
            }
            catch (UnityException ex)
            {
                UnityEngine.Debug.LogError(ex.ToString());
            }
        }




        

        /// <summary>
        /// The JSON is sent as a form field named guid and is URL-encoded. As in Search, only
        /// UnityException is caught.
        /// </summary>
        public static void Upsert(UpsertRecord record, OnUpsertComplete callback = null)
        {
            string adr = method + "://" + host + ":" + port + "/GUID/edit";
            var request = (HttpWebRequest) WebRequest.Create(adr);
            request.Method = "POST";
            string jstr = "guid=" + Uri.EscapeDataString(JsonUtility.ToJson(record));
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(jstr);
            request.ContentLength = requestBytes.LongLength;
            request.ContentType = "application/x-www-form-urlencoded";
            request.GetRequestStream().Write(requestBytes, 0, requestBytes.Length);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    StreamReader stream = new StreamReader(response.GetResponseStream());
                    string content = stream.ReadToEnd();
                    UpsertRecordResult results = new UpsertRecordResult();
                    results.status_code = (int) response.StatusCode;
                    UnityEngine.Debug.Log("Status: " + results.status_code);
                    UnityEngine.Debug.Log("content: " + content);
                    // The body is decoded as a bare UpsertRecord rather than an
                    // UpsertRecordResult, and the wrapper is filled by hand.
                    UpsertRecord r = JsonUtility.FromJson<UpsertRecord>(content);
                    results.record = r;
                    if (callback != null)
                    {
                        callback(results);
                    }
                }
            }
            catch (UnityException ex)
            {
                UnityEngine.Debug.LogError(ex.ToString());
            }
        }


        
        
        /// <summary>
        /// Hashes the UTF-8 bytes and writes each of the 16 digest bytes as two lowercase hex
        /// digits, with PadLeft supplying the leading zero: byte 0x0A becomes "0a". Sixteen pairs
        /// already give 32 characters.
        /// </summary>
        public static string MD5(string strToEncrypt)
        {
            var encoding = new UTF8Encoding();
            var bytes = encoding.GetBytes(strToEncrypt);

            var md5 = new MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(bytes);
            string digest = "";
            for (int i = 0; i < hash.Length; i++)
            {
                digest += Convert.ToString(hash[i], 16).PadLeft(2, '0');
            }

            return digest.PadLeft(32, '0');
        }
    }
}
