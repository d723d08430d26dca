// Stand-in for the video-hosting link parser that ships beside YoutubeLight: it answers from the same
// table (RequestResolver.Videos, from YoutubeVideos.json), looking a link up by its "v=" id, and fails for other links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using YoutubeLight;

public class VideoHostingInfo
{
    public string Title;
    public string DownloadUrl;
    public bool RequiresDecryption;
    public bool IsDecrypted;
}

public class VideoHostingParser
{
    readonly MonoBehaviour owner;
    readonly Dictionary<string, List<VideoHostingInfo>> cache = new Dictionary<string, List<VideoHostingInfo>>();

    public VideoHostingParser(MonoBehaviour owner) { this.owner = owner; }

    public void ParseVideoInfos(string url, Action<List<VideoHostingInfo>> onSuccess, Action<string> onError)
    {
        owner.StartCoroutine(Parse(url, onSuccess, onError));
    }

    IEnumerator Parse(string url, Action<List<VideoHostingInfo>> onSuccess, Action<string> onError)
    {
        yield return null;
        int v = url.IndexOf("v=");
        List<VideoInfo> found;
        if (!RequestResolver.Videos.TryGetValue(v < 0 ? url : url.Substring(v + 2), out found))
        {
            onError("No video found at " + url);
            yield break;
        }
        cache[url] = found.Select(i => new VideoHostingInfo { Title = i.Title, DownloadUrl = i.DownloadUrl, RequiresDecryption = i.RequiresDecryption }).ToList();
        onSuccess(cache[url]);
    }

    public List<VideoHostingInfo> GetCachedVideoInfos(string url)
    {
        List<VideoHostingInfo> infos;
        return cache.TryGetValue(url, out infos) ? infos : null;
    }

    public VideoHostingInfo GetBestCompatibleVideo(List<VideoHostingInfo> infos) { return infos.FirstOrDefault(); }

    public void DecryptVideoUrl(VideoHostingInfo info, Action<VideoHostingInfo> onDone)
    {
        info.IsDecrypted = true;
        onDone(info);
    }
}
