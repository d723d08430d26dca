// Stand-in for the ad server behind the SDK (001_Evmera): HTTP on 127.0.0.1, its port from
// EvmeraServer.json beside it or given. It answers the SDK's endpoints from its own settings and ad
// inventory in that file, serves a blank PNG of each ad's size, and records what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace EvmeraServer
{
    /// <summary>An ad of the inventory; its image is served at images/NAME.png unless url is set.</summary>
    public sealed class InventoryAd
    {
        public string name;
        public string type;
        public string contentType;
        public int ratioId;
        public int width;
        public int height;
        public string markup;
        public string url;
    }

    /// <summary>A request as the server received it, with its answer (null for images).</summary>
    public sealed class Received
    {
        public string Path { get; internal set; }
        public JObject Body { get; internal set; }
        public JObject Answer { get; internal set; }
    }

    public sealed class AdServer : IDisposable
    {
        readonly object sync = new object();
        readonly List<Received> received = new List<Received>();
        readonly Dictionary<string, int> failures = new Dictionary<string, int>();
        readonly HttpListener listener = new HttpListener();
        int signIns, adsServed;

        /// <summary>The settings fields sent at sign-in.</summary>
        public JObject Settings { get; private set; }

        public List<InventoryAd> Inventory { get; private set; }

        public int Port { get; private set; }

        public string Url { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Reads EvmeraServer.json; a negative port takes the file's, 0 a free one.</summary>
        public AdServer(int port = -1)
        {
            JObject file = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvmeraServer", "EvmeraServer.json")));
            Settings = (JObject)file["settings"];
            Inventory = file["inventory"].ToObject<List<InventoryAd>>();
            Port = port < 0 ? (int)file["port"] : port > 0 ? port : FreePort();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>An application key for this server: Base64 of "prefix$url".</summary>
        public string Key(string prefix = "x")
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(prefix + "$" + Url));
        }

        public void Start()
        {
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        /// <summary>The next requests to the path are answered with an errors body.</summary>
        public void Fail(string path, int times)
        {
            lock (sync) failures[path] = times;
        }

        public Received[] Requests(string path = null)
        {
            lock (sync) return received.Where(r => path == null || r.Path == path).ToArray();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e) { Console.Error.WriteLine("ad server: " + e.Message); }
            }
        }

        void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            JObject body = null;
            if (context.Request.HasEntityBody)
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = JObject.Parse(reader.ReadToEnd());

            byte[] bytes = null;
            var record = new Received { Path = path, Body = body };
            lock (sync)
            {
                received.Add(record);
                int fail;
                if (failures.TryGetValue(path, out fail) && fail > 0)
                {
                    failures[path] = fail - 1;
                    record.Answer = JObject.Parse("{\"errors\":[{\"code\":500,\"detail\":\"failure requested\"}]}");
                }
                else if (path == "api/signin") record.Answer = SignIn();
                else if (path == "api/getAd") record.Answer = GetAd((JArray)body["adUnits"]);
                else if (path.StartsWith("api/")) record.Answer = new JObject { ["data"] = new JObject() };
                else
                {
                    InventoryAd ad = Inventory.FirstOrDefault(a => "images/" + a.name + ".png" == path);
                    if (ad != null) bytes = Png(ad.width, ad.height);
                }
            }

            HttpListenerResponse response = context.Response;
            if (record.Answer != null)
            {
                bytes = Encoding.UTF8.GetBytes(record.Answer.ToString(Newtonsoft.Json.Formatting.None));
                response.ContentType = "application/json";
            }
            else if (bytes != null) response.ContentType = "image/png";
            else
            {
                response.StatusCode = 404;
                bytes = new byte[0];
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        JObject SignIn()
        {
            var settings = new JObject { ["version"] = 1, ["fields"] = Settings };
            return new JObject { ["data"] = new JObject { ["accessToken"] = "token-" + ++signIns, ["settings"] = settings } };
        }

        /// <summary>Each group gets ads of its type and ratio from the inventory, in turn; none gives null.</summary>
        JObject GetAd(JArray groups)
        {
            var ads = new JArray();
            var resources = new JArray();
            var indexes = new Dictionary<InventoryAd, int>();
            foreach (JObject group in groups)
            {
                InventoryAd[] matches = Inventory.Where(a => a.ratioId == (int)group["ratioId"] && a.type == (string)group["type"]).ToArray();
                if (matches.Length == 0)
                {
                    ads.Add(JValue.CreateNull());
                    continue;
                }
                var list = new JArray();
                for (int i = 0; i < (int)group["amount"]; i++)
                {
                    InventoryAd ad = matches[i % matches.Length];
                    int index;
                    if (!indexes.TryGetValue(ad, out index))
                    {
                        indexes[ad] = index = resources.Count;
                        resources.Add(new JObject
                        {
                            ["type"] = ad.type,
                            ["contentType"] = ad.contentType,
                            ["url"] = ad.url ?? Url + "/images/" + ad.name + ".png",
                            ["markup"] = ad.markup
                        });
                    }
                    list.Add(new JObject { ["adId"] = "ad-" + ++adsServed, ["resourceIndex"] = index });
                }
                ads.Add(list);
            }
            return new JObject { ["data"] = new JObject { ["ads"] = ads, ["resources"] = resources } };
        }

        /// <summary>A white greyscale PNG of the given size.</summary>
        static byte[] Png(int width, int height)
        {
            var raw = new byte[(width + 1) * height];
            for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (width + 1) == 0 ? 0 : 255);
            var deflated = new MemoryStream();
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress, true)) deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            byte[] zlib = new byte[] { 0x78, 0x9C }.Concat(deflated.ToArray()).Concat(BigEndian((b << 16) | a)).ToArray();

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            Chunk(png, "IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", zlib);
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFFu;
            foreach (byte x in typed)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((uint)data.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            png.Write(BigEndian(crc ^ 0xFFFFFFFFu), 0, 4);
        }

        static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
