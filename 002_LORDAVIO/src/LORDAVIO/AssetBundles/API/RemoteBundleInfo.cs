/*
 * Plain data class holding a url string and a uint crc, with no behaviour.
 */
namespace LORDAVIO.AssetBundles.API
{
    public class RemoteBundleInfo
    {
        public uint crc;
        public string url;
    }
}
