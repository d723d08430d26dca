using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

/// <summary>
/// One channel of the rides file: a menu tile that opens a booth of videos, a ride scene or an
/// action URL.
/// </summary>
public class ChannelInfo {

	public string title;
	public string icon;
	public string scene;
	public string action;
	public string actionLabel;
	public bool isNew;
	public bool isUpdated;
	public bool isBrandChannel;
	public bool randomize;
	public int orientation = 180;
	public bool allowad = true;
	public List<ContentInfo> content = new List<ContentInfo>();

	/// <summary>
	/// Reads a channel element; returns null for one without a title. The new and updated badges
	/// come from the element's flags.
	/// </summary>
	public static ChannelInfo Parse(string channelXml, bool newFromHistory, bool updatedFromHistory) {
		XElement e = XElement.Parse(channelXml);
		ChannelInfo ci = new ChannelInfo();
		ci.title = Text(e, "title");
		if (string.IsNullOrEmpty(ci.title)) {
			return null;
		}
		ci.icon = Text(e, "icon");
		ci.scene = Text(e, "scene");
		ci.action = Text(e, "action");
		ci.actionLabel = Text(e, "actionLabel");
		ci.isNew = Flag(e, "new", false);
		ci.isUpdated = Flag(e, "updated", false);
		ci.isBrandChannel = Flag(e, "brand", false);
		ci.randomize = Flag(e, "randomize", false);
		ci.allowad = Flag(e, "allowad", true);
		ci.orientation = (int)Number(e, "orientation", 180f);
		foreach (XElement c in e.Elements("content")) {
			ContentInfo item = new ContentInfo();
			item.url = Text(c, "url");
			item.title = Text(c, "title");
			item.type = (ContentInfo.ContentInfoType)Enum.Parse(typeof(ContentInfo.ContentInfoType), Text(c, "type", "Video360"));
			item.playerType = (ContentInfo.PlayerType)Enum.Parse(typeof(ContentInfo.PlayerType), Text(c, "playerType", "Default"));
			item.startSeek = Number(c, "startSeek", -1f);
			item.quality = (int)Number(c, "quality", 720f);
			ci.content.Add(item);
		}
		return ci;
	}

	static string Text(XElement e, string name, string defaultValue = "") {
		XAttribute a = e.Attribute(name);
		return a == null ? defaultValue : a.Value;
	}

	static bool Flag(XElement e, string name, bool defaultValue) {
		XAttribute a = e.Attribute(name);
		return a == null ? defaultValue : a.Value == "true" || a.Value == "1";
	}

	static float Number(XElement e, string name, float defaultValue) {
		XAttribute a = e.Attribute(name);
		return a == null ? defaultValue : float.Parse(a.Value, CultureInfo.InvariantCulture);
	}
}
