/*
 * Chooses which of the scene's video player objects shows a piece of content. ActivePlayer first
 * resolves a Default player type from the content type. It then looks for a player with that type
 * and falls back to one marked isDefault. Finally it activates only the chosen object and
 * deactivates the rest.
 */
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;
using CoreX;
using RenderHeads.Media.AVProVideo;

public class BoothPlayer : MonoBehaviour
{
        public bool isDefault;
        public ContentInfo.PlayerType playerType = ContentInfo.PlayerType.Surround360;

        public static GameObject ActivePlayer(BoothPlayer[] players, ContentInfo.PlayerType tp, ContentInfo.ContentInfoType ct) {
                if (tp == ContentInfo.PlayerType.Default)
                        tp = GetDefaultPlayerType(ct);

                BoothPlayer foundDefault = null;
                BoothPlayer foundToken = null;
                // The loop stops at the first type match, so foundDefault only covers the players
                // checked before that point. It is needed only when there is no match, and then
                // every player has been checked.
                foreach (BoothPlayer p in players) {
                        if (p.isDefault)
                                foundDefault = p;
                        if (p.playerType == tp) {
                                foundToken = p;
                                break;
                        }
                }
                if (foundToken == null)
                        foundToken = foundDefault;

                if (foundToken != null) {
                        foreach (BoothPlayer p in players) {
                                if (p != foundToken) {
                                        p.gameObject.SetActive(false);
                                }
                        }
                        foundToken.gameObject.SetActive(true);
                }
                else
                {
                        Debug.LogError("No player found!");
                }
                return foundToken.gameObject;
        }

        /// <summary>
        /// Flat content (2D video, images and 2D music video) maps to Plane360. Every other type,
        /// including 360 video, maps to Surround360.
        /// </summary>
        private static ContentInfo.PlayerType GetDefaultPlayerType(ContentInfo.ContentInfoType ct) {
                ContentInfo.PlayerType res = ContentInfo.PlayerType.Surround360;
                switch (ct) {
                case ContentInfo.ContentInfoType.Video2D:                            
                case ContentInfo.ContentInfoType.Image:                            
                case ContentInfo.ContentInfoType.MusicVideo2D:
                        res = ContentInfo.PlayerType.Plane360;
                        break;                        
                }
                return res;
        }
}
