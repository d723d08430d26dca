/*
 * Enumerations shared by the SDK for unit layout and bending, the SDK mode, the ad format, scene
 * tags and the server environment.
 */
namespace Evmera
{
	public enum Axis
	{
		X,
		Y
	}

	public enum WidthHeight
	{
		Width,
		Height
	}

	public enum ConcaveConvex
	{
		Convex,
		Concave
	}

	public enum ContentType
	{
		Image,
		Html
	}

	/// <summary>
	/// Undefined is value 0, so an unset field reads as Undefined. Mobile and VR choose their own
	/// constants, and Undefined shares the AR branch in Constants.
	/// </summary>
	public enum SDKMode
	{
		Undefined,
		AR,
		VR,
		Mobile
	}

	public enum UnitType
	{
		Clickable,
		NonClickable
	}

	#region adformat

	public enum AdType
	{
		Image,
		Video,
		Application
	}

	public enum Ratio
	{
		Box,
		Portrait,
		Landscape
	}

	public enum TimePeriod
	{
		None,
		Past,
		Present,
		Future,
		Various
	}

	public enum Size
	{
		None,
		S,
		M,
		L,
		Various
	}

	public enum Location
	{
		Forest,
		Dessert,
		City,
		Suburb,
		Industrial,
		Space,
		Ocean,
		Arena,
		Other
	}

	public enum SceneTime
	{
		None,
		Day,
		Night,
		Various
	}

	public enum SceneLighting
	{
		None,
		Light,
		Dark,
		Various
	}

	public enum AdSetting
	{
		None,
		Indoor,
		Outdoor,
		Various
	}

	/// <summary>
	/// Each member names one of the tag enums in this file.
	/// </summary>
	public enum Tag
	{
		UnitType,
		Ratio,
		Size,
		TimePeriod,
		AdSetting,
		SceneLighting,
		SceneTime
	}

	/// <summary>
	/// RELEASE is 0, the default. HOST_ADDRESS_TEMPLATE maps each value to its host, and only
	/// outside the editor.
	/// </summary>
	public enum Environment
	{
		RELEASE,
		SANDBOX
	}
	#endregion

}
