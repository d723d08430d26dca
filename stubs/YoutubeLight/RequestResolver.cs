// Stand-in for the YoutubeLight resolver (YouTube video id to direct stream URLs). YouTube can't be
// reached here: it answers from a table read from YoutubeLight/YoutubeVideos.json next to the program
// (to which the host may add), and not at all for other videos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Hosting;

namespace YoutubeLight
{
    public enum VideoType { Mp4 }

    public class VideoInfo
    {
        public VideoType VideoType { get; set; }
        public int Resolution { get; set; }
        public int FormatCode { get; set; }
        public bool RequiresDecryption { get; set; }
        public string DownloadUrl { get; set; }
        public string Title { get; set; }
    }

    public class RequestResolver : MonoBehaviour
    {
        /// <summary>Host control: the streams of each known video, by video id; the file's again after each reset.</summary>
        public static Dictionary<string, List<VideoInfo>> Videos = Load();

        static RequestResolver() { Engine.Resetting += () => Videos = Load(); }

        static Dictionary<string, List<VideoInfo>> Load()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "YoutubeLight", "YoutubeVideos.json");
            return JsonConvert.DeserializeObject<Dictionary<string, List<VideoInfo>>>(File.ReadAllText(path));
        }

        public List<VideoInfo> videoInfos = new List<VideoInfo>();

        public IEnumerator GetDownloadUrls(Action callback, string videoUrl, bool decryptionNeeded)
        {
            yield return null;
            List<VideoInfo> found;
            if (!Videos.TryGetValue(videoUrl, out found)) yield break;
            videoInfos = new List<VideoInfo>(found);
            callback();
        }

        /// <summary>The table's URLs are already playable, so decrypting hands the URL back on a later frame.</summary>
        public IEnumerator DecryptDownloadUrl(Action<string> callback, VideoInfo videoInfo)
        {
            yield return null;
            callback(videoInfo.DownloadUrl);
        }
    }
}
