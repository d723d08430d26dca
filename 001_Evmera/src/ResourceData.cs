/*
 * Holds one ad resource, filled by Create, which casts the content both ways: a Texture2D sets
 * texture, a string sets markup, and anything else leaves both null.
 */
using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// An ad's resource: an image texture or HTML markup.
    /// </summary>
    internal sealed class ResourceData
    {
        public AdType type { get; private set; }

        public ContentType contentType { get; private set; }

        public Texture2D texture { get; private set; }

        public string markup { get; private set; }

        public static ResourceData Create(AdType type, ContentType contentType, object content)
        {
            return new ResourceData
            {
                type = type,
                contentType = contentType,
                texture = content as Texture2D,
                markup = content as string
            };
        }
    }
}
