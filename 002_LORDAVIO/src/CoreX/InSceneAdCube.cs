using UnityEngine;

namespace CoreX
{
    public class InSceneAdCube : MonoBehaviour
    {
    }

    public class UITileAd : MonoBehaviour
    {
    }
}
