// Stand-in for the Unity engine API (UnityEngine.WWW); not Unity's code.
// Real HTTP through HttpClient (http/https) to this machine only (any other host fails as offline); file:// URLs are read from disk. The request starts in the constructor;
// yield the WWW in a coroutine (it is a CustomYieldInstruction) or poll isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        /// <summary>
        /// Response headers are collected here with upper-cased keys, but unlike Unity's WWW no
        /// responseHeaders property exposes them.
        /// </summary>
        readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Run(url, postData, headers));
        }

        async Task Run(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    m_Bytes = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                if (!uri.IsLoopback)
                {
                    m_Error = "Cannot resolve destination host"; // offline: no run reaches a host off this machine
                    return;
                }
                using var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var kv in headers)
                        if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(kv.Key);
                            req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        }
                using var resp = await s_Client.SendAsync(req).ConfigureAwait(false);
                m_Bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                m_ResponseHeaders["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                foreach (var h in resp.Headers) m_ResponseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) m_ResponseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                if ((int)resp.StatusCode >= 400) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception e)
            {
                m_Error = e is HttpRequestException hre && hre.InnerException != null ? hre.InnerException.Message : e.Message;
            }
            finally
            {
                m_Done = true;
            }
        }

        public string url { get; }
        public bool isDone => m_Done;
        public override bool keepWaiting => !m_Done;
        /// <summary>
        /// Jumps from 0 to 1 when the request ends, whereas Unity's reports the fraction downloaded
        /// so far.
        /// </summary>
        public float progress => m_Done ? 1f : 0f;
        public string error => m_Done ? m_Error : null;
        public byte[] bytes => m_Done ? m_Bytes : new byte[0];
        public string text => m_Done ? Encoding.UTF8.GetString(m_Bytes) : string.Empty;

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture == null || !m_Done) return;
            texture.LoadImage(m_Bytes);
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity's disposes of the underlying request.
        /// </summary>
        public void Dispose() { }
    }
}
