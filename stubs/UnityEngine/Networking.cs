// Stand-in for Unity's networking: UnityWebRequest and WWW over real HTTP (and file://) with their
// handlers, errors and progress; asset bundles (a bundle is the downloaded bytes, checked against a
// non-zero CRC32) with Unity's version cache. Transfers run in the background and their results
// land on the main thread at the start of the next frame, which waits for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Hosting;
using UnityEngine.Networking;

namespace UnityEngine.Hosting
{
    internal sealed class HttpResult
    {
        internal byte[] body = new byte[0];
        internal long status;
        internal string networkError;
    }

    internal static class Transport
    {
        /// <summary>
        /// Every request gives up after 30 seconds and reports "Request timeout", whereas
        /// UnityWebRequest's timeout defaults to 0, meaning no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        internal static Task<HttpResult> Fetch(string url, string method, Dictionary<string, string> headers, byte[] body)
        {
            return Task.Run(() => FetchNow(url, method, headers, body));
        }

        static HttpResult FetchNow(string url, string method, Dictionary<string, string> headers, byte[] body)
        {
            var result = new HttpResult();
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { result.networkError = "Malformed URL"; return result; }
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) { result.networkError = "Cannot connect to destination host"; return result; }
                    result.body = File.ReadAllBytes(uri.LocalPath);
                    result.status = 0;
                    return result;
                }
                if (uri.Scheme != "http" && uri.Scheme != "https") { result.networkError = "Unsupported protocol"; return result; }
                var msg = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri);
                string contentType = null;
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                }
                HttpResponseMessage response = client.SendAsync(msg).Result;
                result.status = (long)response.StatusCode;
                result.body = response.Content.ReadAsByteArrayAsync().Result;
            }
            catch (Exception e)
            {
                Exception inner = e is AggregateException ? e.InnerException : e;
                result.networkError = inner is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
            return result;
        }

        internal static string StatusText(long status)
        {
            switch (status)
            {
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                case 503: return "Service Unavailable";
                default: return "Error";
            }
        }
    }

    internal static class Crc32
    {
        static readonly uint[] table = Enumerable.Range(0, 256).Select(i =>
        {
            uint c = (uint)i;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        internal static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received;

        public byte[] data { get { return received; } }
        public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
        public void Dispose() { }

        internal virtual void Receive(byte[] bytes, UnityWebRequest request)
        {
            received = bytes;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly uint crc;
        readonly uint version;
        readonly string url;

        public DownloadHandlerAssetBundle(string url, uint crc) : this(url, 0u, crc) { }

        public DownloadHandlerAssetBundle(string url, uint version, uint crc)
        {
            this.url = url;
            this.version = version;
            this.crc = crc;
        }

        public AssetBundle assetBundle { get; private set; }

        internal override void Receive(byte[] bytes, UnityWebRequest request)
        {
            base.Receive(bytes, request);
            if (request.responseCode >= 400) return;
            string error;
            assetBundle = AssetBundle.FromBytes(Path.GetFileName(new Uri(url).AbsolutePath), bytes, crc, out error);
            if (assetBundle == null) { request.SetError(error); return; }
            if (version > 0) Caching.Store(url, version, bytes);
        }

        internal bool TryFromCache(UnityWebRequest request)
        {
            if (version == 0) return false;
            byte[] cached = Caching.Read(url, version);
            if (cached == null) return false;
            Receive(cached, request);
            return true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress { get { return webRequest.downloadProgress; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation operation;
        string errorText;
        bool networkError;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isDone { get { return operation != null && operation.isDone; } }
        public bool isNetworkError { get { return networkError; } }
        public bool isHttpError { get { return responseCode >= 400; } }
        public string error { get { return errorText; } }
        /// <summary>
        /// Progress here is 0 before sending, 0.5 while in flight and 1 when done, rather than
        /// following the bytes received as Unity's does.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : (operation != null ? 0.5f : 0f); } }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        internal void SetError(string message) { errorText = message; }

        [Obsolete("Use SendWebRequest")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            var bundle = downloadHandler as DownloadHandlerAssetBundle;
            if (bundle != null && bundle.TryFromCache(this))
            {
                Engine.TrackIO(Task.FromResult(0), () => operation.Complete());
                return operation;
            }
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            Task<HttpResult> task = Transport.Fetch(url, method, headers, uploadHandler != null ? uploadHandler.payload : null);
            Engine.TrackIO(task, () =>
            {
                HttpResult r = task.Result;
                if (r.networkError != null)
                {
                    networkError = true;
                    errorText = r.networkError;
                }
                else
                {
                    responseCode = r.status;
                    if (responseCode >= 400) errorText = "HTTP/1.1 " + responseCode + " " + Transport.StatusText(responseCode);
                    if (downloadHandler != null) downloadHandler.Receive(r.body, this);
                }
                operation.Complete();
            });
            return operation;
        }

        /// <summary>
        /// Disposing does nothing here, so a request in flight still completes and fills its
        /// handler, unlike Unity, where Dispose aborts an unfinished request and disposes its
        /// handlers.
        /// </summary>
        public void Dispose() { }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null);
        }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            this.url = url;
            request = new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null);
            request.SendWebRequest();
        }

        public string url { get; private set; }
        public bool isDone { get { return request.isDone; } }
        public override bool keepWaiting { get { return !request.isDone; } }

        public string error
        {
            get
            {
                if (!request.isDone) return null;
                if (request.isNetworkError) return request.error;
                if (request.responseCode >= 400) return request.responseCode + " " + Hosting.Transport.StatusText(request.responseCode);
                return null;
            }
        }

        public byte[] bytes { get { return request.downloadHandler.data ?? new byte[0]; } }
        public string text { get { return request.isDone ? (request.downloadHandler.text ?? "") : ""; } }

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
            if (texture == null) return;
            if (!texture.LoadImage(bytes)) Debug.LogError("WWW: the downloaded data is not an image: " + url);
        }

        public void Dispose() { request.Dispose(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>An asset bundle is its bytes. Two bundles with the same bytes can't be loaded at once, as in Unity.</summary>
    public class AssetBundle : Object
    {
        static readonly Dictionary<uint, AssetBundle> loaded = new Dictionary<uint, AssetBundle>();
        uint contentCrc;

        static AssetBundle() { Engine.Resetting += () => loaded.Clear(); }

        internal static AssetBundle FromBytes(string name, byte[] data, uint expectedCrc, out string error)
        {
            error = null;
            uint crc = Hosting.Crc32.Compute(data);
            if (expectedCrc != 0 && crc != expectedCrc)
            {
                error = string.Format("CRC Mismatch. Provided {0:x}, calculated {1:x} from data. Will not load AssetBundle '{2}'", expectedCrc, crc, name);
                Debug.LogError(error);
                return null;
            }
            AssetBundle other;
            if (loaded.TryGetValue(crc, out other) && other)
            {
                error = "The AssetBundle '" + name + "' can't be loaded because another AssetBundle with the same files is already loaded.";
                Debug.LogError(error);
                return null;
            }
            var bundle = new AssetBundle { name = name, contentCrc = crc };
            loaded[crc] = bundle;
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0u); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc)
        {
            var r = new AssetBundleCreateRequest();
            Engine.TrackIO(Task.FromResult(0), () =>
            {
                if (File.Exists(path))
                {
                    string e;
                    r.assetBundle = FromBytes(Path.GetFileName(path), File.ReadAllBytes(path), crc, out e);
                }
                else Debug.LogError("Unable to open archive file: " + path);
                r.Complete();
            });
            return r;
        }

        /// <summary>
        /// The argument is ignored here: with true, Unity also destroys the objects loaded from the
        /// bundle, which this stub does not do.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(contentCrc);
            OnEngineDestroy();
        }
    }

    /// <summary>Unity's cache of versioned asset bundle downloads, kept under the data folder.</summary>
    public static class Caching
    {
        static string Folder { get { return Path.Combine(Engine.DataPath, "Caching"); } }

        static string FileFor(string url, uint version)
        {
            uint key = Hosting.Crc32.Compute(Encoding.UTF8.GetBytes(url));
            return Path.Combine(Folder, key.ToString("x8") + "_" + version);
        }

        internal static void Store(string url, uint version, byte[] data)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(FileFor(url, version), data);
        }

        internal static byte[] Read(string url, uint version)
        {
            string f = FileFor(url, version);
            return File.Exists(f) ? File.ReadAllBytes(f) : null;
        }

        public static bool IsVersionCached(string url, int version) { return File.Exists(FileFor(url, (uint)version)); }

        public static bool ClearCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }
    }
}
