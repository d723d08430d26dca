using UnityEngine;


namespace UnityStandardAssets.Water
{
	/// <summary>
	/// Reuses the keyword switching from Displace unchanged, under its own component type.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(WaterBase))]
	public class GerstnerDisplace : Displace
	{
	}
}
