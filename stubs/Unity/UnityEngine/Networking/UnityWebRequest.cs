// Stand-in for the Unity engine API (UnityEngine.Networking: UnityWebRequest, UnityWebRequestAsyncOperation,
// DownloadHandler(Buffer/Texture), UploadHandler(Raw), multipart form sections, UnityWebRequestTexture); not Unity's code.
// Requests really go out through HttpClient to this machine (127.0.0.1/localhost; any other host fails as offline;
// file:// URIs are read from disk, as Unity does). The result is written by
// the worker thread, then the operation is marked done, so a coroutine that yields SendWebRequest() resumes on the
// first frame after the response (or the error) has arrived. Errors follow Unity 2018/2019: a transport failure or
// timeout sets isNetworkError with responseCode 0; a status of 400 or more sets isHttpError and keeps the body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal void Finish() { SetDone(); }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,             // the code sets its own Cookie header
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,  // Unity's default redirectLimit
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        volatile bool m_Aborted;

        public UnityWebRequest() { }

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; } = kHttpVerbGET;

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public bool isDone { get { return m_Operation != null && m_Operation.isDone; } }
        public bool isModifiable { get { return m_Operation == null; } }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData));
        }

        /// <summary>POST of a url-encoded string body (application/x-www-form-urlencoded).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WWWTranscoder.URLEncode(postData));
            var up = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var up = new UploadHandlerRaw(formData != null ? formData.data : null);
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
            if (formData != null)
            {
                foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
                up.contentType = formData.headers.ContainsKey("Content-Type") ? formData.headers["Content-Type"] : up.contentType;
            }
            return r;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        /// <summary>POST of multipart/form-data sections with a generated boundary.</summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            byte[] boundary = GenerateBoundary();
            return Post(uri, multipartFormSections, boundary);
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            var up = new UploadHandlerRaw(body)
            {
                contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary)
            };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var rnd = new System.Random();
            var b = new byte[40];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[rnd.Next(chars.Length)];
            return b;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string bnd = Encoding.UTF8.GetString(boundary);
            var ms = new MemoryStream();
            void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
            if (multipartFormSections != null)
            {
                foreach (var section in multipartFormSections)
                {
                    W("\r\n--" + bnd + "\r\n");
                    string disposition = "form-data";
                    if (!string.IsNullOrEmpty(section.sectionName)) disposition += "; name=\"" + section.sectionName + "\"";
                    if (!string.IsNullOrEmpty(section.fileName)) disposition += "; filename=\"" + section.fileName + "\"";
                    W("Content-Disposition: " + disposition + "\r\n");
                    if (!string.IsNullOrEmpty(section.contentType)) W("Content-Type: " + section.contentType + "\r\n");
                    W("\r\n");
                    var data = section.sectionData ?? new byte[0];
                    ms.Write(data, 0, data.Length);
                }
            }
            W("\r\n--" + bnd + "--");
            return ms.ToArray();
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            if (!isModifiable) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_RequestHeaders[name] = value;
        }

        /// <summary>Starts the request; the operation is done when the response or the error has arrived.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Operation = op;
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task.Run(() => Run(op));
            return op;
        }

        [Obsolete("UnityWebRequest.Send() has been renamed to SendWebRequest().")]
        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public void Abort()
        {
            if (m_Operation == null || m_Operation.isDone) return;
            m_Aborted = true;
            try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        void Fail(string message)
        {
            responseCode = 0;
            error = message;
            result = Result.ConnectionError;
        }

        async Task Run(UnityWebRequestAsyncOperation op)
        {
            try
            {
                Uri target;
                if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out target))
                {
                    Fail("Malformed URL");
                }
                else if (target.IsFile)
                {
                    RunFile(target);
                }
                else if (target.Scheme != "http" && target.Scheme != "https")
                {
                    Fail("Unsupported Protocol");
                }
                else if (!target.IsLoopback)
                {
                    Fail("Cannot resolve destination host"); // offline: no run reaches a host off this machine
                }
                else
                {
                    await RunHttp(target).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            finally
            {
                op.Finish();
            }
        }

        void RunFile(Uri target)
        {
            // "file:///" + an absolute path ("file:////tmp/x") is a local path to Unity; .NET reads it as a UNC share.
            string path = target.IsUnc ? "/" + target.Host + Uri.UnescapeDataString(target.AbsolutePath) : target.LocalPath;
            if (!File.Exists(path))
            {
                Fail("Cannot connect to destination host");
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            downloadedBytes = (ulong)data.Length;
            responseCode = 0; // Unity reports 0 for file:// requests
            result = Result.Success;
            if (downloadHandler != null) downloadHandler.ReceiveData(data, null);
        }

        async Task RunHttp(Uri target)
        {
            using (var req = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target))
            {
                byte[] body = uploadHandler != null ? uploadHandler.data : null;
                if (body != null)
                {
                    req.Content = new ByteArrayContent(body);
                    uploadedBytes = (ulong)body.Length;
                    string ct = uploadHandler.contentType ?? "application/octet-stream";
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                foreach (var h in m_RequestHeaders)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && req.Content != null)
                    {
                        req.Content.Headers.Remove("Content-Type");
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                    }
                    else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                    {
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }

                HttpResponseMessage resp;
                try
                {
                    resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseContentRead, m_Cancel.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Fail(m_Aborted ? "Request aborted" : "Request timeout");
                    return;
                }
                catch (HttpRequestException e)
                {
                    var se = e.InnerException as SocketException;
                    if (se != null && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.TryAgain || se.SocketErrorCode == SocketError.NoData))
                        Fail("Cannot resolve destination host");
                    else
                        Fail("Cannot connect to destination host");
                    return;
                }

                using (resp)
                {
                    byte[] data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    m_ResponseHeaders = headers;
                    downloadedBytes = (ulong)data.Length;
                    responseCode = (long)resp.StatusCode;
                    string contentType;
                    headers.TryGetValue("Content-Type", out contentType);
                    if (downloadHandler != null) downloadHandler.ReceiveData(data, contentType);
                    if (responseCode >= 400)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                    else
                    {
                        result = Result.Success;
                    }
                }
            }
        }
    }

    /// <summary>URL encoding as Unity's WWW escapes it (spaces as '+').</summary>
    internal static class WWWTranscoder
    {
        internal static string URLEncode(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        protected byte[] m_Data;
        protected string m_ContentType;
        volatile bool m_IsDone;

        public bool isDone { get { return m_IsDone; } }

        public byte[] data { get { return GetData(); } }

        /// <summary>The body as text (UTF-8 unless the response's Content-Type names another charset); "" before data arrives.</summary>
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_Data; }

        protected virtual string GetText()
        {
            byte[] d = GetData();
            if (d == null) return "";
            Encoding enc = Encoding.UTF8;
            if (!string.IsNullOrEmpty(m_ContentType))
            {
                try
                {
                    var ct = MediaTypeHeaderValue.Parse(m_ContentType);
                    if (!string.IsNullOrEmpty(ct.CharSet)) enc = Encoding.GetEncoding(ct.CharSet.Trim('"'));
                }
                catch (Exception) { }
            }
            return enc.GetString(d);
        }

        internal virtual void ReceiveData(byte[] received, string contentType)
        {
            m_Data = received;
            m_ContentType = contentType;
            m_IsDone = true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler != null ? www.downloadHandler.text : null;
        }
    }

    /// <summary>Decodes the body (PNG/JPG) into a Texture2D when asked, through the engine stand-in's image loader.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable = true;
        Texture2D m_Texture;

        public DownloadHandlerTexture() { }

        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Data != null)
                {
                    m_Texture = new Texture2D(2, 2);
                    if (!ImageConversion.LoadImage(m_Texture, m_Data, !m_Readable))
                        Debug.LogWarning("DownloadHandlerTexture: the downloaded data is not an image that can be decoded");
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerTexture;
            if (h == null) throw new InvalidOperationException("Cannot get content from an unsupported DownloadHandler");
            return h.texture;
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Always 1 in this stub, even before the request is sent, unlike Unity, where the value
        /// reports how much of the body has been uploaded so far.
        /// </summary>
        public float progress { get { return 1f; } }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        readonly string m_Name;
        readonly byte[] m_Data;
        readonly string m_ContentType;

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form data section without body data");
            m_Name = name;
            m_Data = data;
            m_ContentType = contentType;
        }

        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }

        public MultipartFormDataSection(byte[] data) : this(null, data) { }

        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
        {
            if (string.IsNullOrEmpty(data)) throw new ArgumentException("Cannot create a multipart form data section without body data");
            if (encoding == null) encoding = Encoding.UTF8;
            m_Name = name;
            m_Data = encoding.GetBytes(data);
            m_ContentType = contentType;
        }

        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }

        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain; encoding=utf-8") { }

        public MultipartFormDataSection(string data) : this(null, data) { }

        public string sectionName { get { return m_Name; } }
        public byte[] sectionData { get { return m_Data; } }
        public string fileName { get { return null; } }
        public string contentType { get { return m_ContentType; } }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        readonly string m_Name;
        readonly byte[] m_Data;
        readonly string m_FileName;
        readonly string m_ContentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form file section without body data");
            m_Name = string.IsNullOrEmpty(name) ? "file" : name;
            m_Data = data;
            m_FileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            m_ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }

        public string sectionName { get { return m_Name; } }
        public byte[] sectionData { get { return m_Data; } }
        public string fileName { get { return m_FileName; } }
        public string contentType { get { return m_ContentType; } }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return GetTexture(uri, false);
        }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}
