/*
 * Plain property classes for ad and error responses. A successful ad response nests ads as an
 * array of arrays and lists resources, each with a type, content type, URL and markup, separately.
 * An error response holds a list of coded messages.
 */
using UnityEngine;

namespace Evmera.Communication.Models
{
    internal sealed class ResponseAd
    {
        public Data data { get; set; }

        public class UnitData
        {
            public string adId { get; set; }
            public int resourceIndex { get; set; }
        }

        public class UnitResource
        {
            public string type { get; set; }
            public string contentType { get; set; }
            public string url { get; set; }
            public string markup { get; set; }
        }

        public class Data
        {
            public UnitData[][] ads { get; set; }
            public UnitResource[] resources { get; set; }
        }
    }

    internal sealed class ResponseError
    {
        public ErrorMessage[] errors { get; set; }

        public class ErrorMessage
        {
            public int code { get; set; }
            public string detail { get; set; }

            public override string ToString()
            {
                // With code 404 and detail "Not found", this returns "#404: Not found".
                return string.Format("#{0}: {1}", code, detail);
            }
        }
    }
}
