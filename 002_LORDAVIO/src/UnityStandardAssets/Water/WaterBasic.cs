/*
 * Scrolls the wave offsets of the renderer's shared material every frame, in edit mode as well, so
 * every renderer using that material scrolls together.
 */
using UnityEngine;


namespace UnityStandardAssets.Water
{
	[ExecuteInEditMode]
	public class WaterBasic : MonoBehaviour
	{
		void Update()
		{
			var renderer = GetComponent<Renderer>();
			if (!renderer)
			{
				return;
			}
			var mat = renderer.sharedMaterial;
			if (!mat)
			{
				return;
			}

			var waveSpeed = mat.GetVector("WaveSpeed");
			var waveScale = mat.GetFloat("_WaveScale");

			// The offset is WaveSpeed times (Time.time / 20) times _WaveScale, wrapped into 0..1
			// per component; a speed of 2 and a scale of 0.5 at 40 seconds give 2, which wraps to
			// 0.
			var t = (Time.time/20.0f);
			var offsetClamped = waveSpeed*(t*waveScale);
			var offsetVec4 = new Vector4(Mathf.Repeat(offsetClamped.x, 1.0f), Mathf.Repeat(offsetClamped.y, 1.0f),
			                             Mathf.Repeat(offsetClamped.z, 1.0f), Mathf.Repeat(offsetClamped.w, 1.0f));
			mat.SetVector("_WaveOffset", offsetVec4);
		}
	}
}
