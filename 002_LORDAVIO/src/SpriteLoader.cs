using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
public class SpriteLoader : MonoBehaviour 
{
    /// <summary>
    /// This cache is static, so every instance in every scene shares it. A URL is downloaded once,
    /// unless two instances start before the first download finishes or the download fails.
    /// </summary>
    private static Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();
 

    public string spriteURL;

    IEnumerator Start()
    {
        Sprite spriteToUse = null;
        if (spriteCache.ContainsKey(spriteURL))
        {
            spriteToUse = spriteCache[spriteURL];
            GetComponent<UnityEngine.UI.Image>().sprite = spriteToUse;
        }
        else
        {
            WWW www = new WWW(spriteURL);
            yield return www;
            Texture2D texture = new Texture2D(2, 2, TextureFormat.DXT1, false);
            www.LoadImageIntoTexture(texture);
            Rect rec = new Rect(0, 0, texture.width, texture.height);
            // The pivot is centered and pixels per unit is 100.
            spriteToUse = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100);
            GetComponent<UnityEngine.UI.Image>().sprite = spriteToUse;

            if (string.IsNullOrEmpty(www.error))
                spriteCache[spriteURL] = spriteToUse;

            www.Dispose();
            www = null;
        }

        yield return new WaitForEndOfFrame();
    }
}
