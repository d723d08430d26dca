// Stand-in for Unity Standard Assets' WaterBase (water quality settings); the water scripts only
// require it on their object.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public class WaterBase : MonoBehaviour { }
}
