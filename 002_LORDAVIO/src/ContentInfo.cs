/// <summary>
/// One playable item of a channel.
/// </summary>
public class ContentInfo {

	public enum PlayerType {
		Default,
		Surround360,
		Plane360
	}

	public enum ContentInfoType {
		Video360,
		Video2D,
		Image,
		MusicVideo2D,
		VRAd
	}

	public string url;
	public string title;
	public ContentInfoType type;
	public PlayerType playerType;
	/// <summary>
	/// Start position in milliseconds; -1 plays from the start.
	/// </summary>
	public float startSeek = -1f;
	public int quality = 720;
}
