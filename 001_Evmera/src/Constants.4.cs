/*
 * Editor-side constants: keys whose text matches settings field names such as ratio, bend and
 * radius, the labels shown for them, tooltips, menu paths and layout values. These are plain
 * strings, so a changed key text has to be matched wherever it is looked up.
 */
using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		public static class Editor
		{
			public const string LOGOTYPE_TEXTURE = "Textures/evmeraLogo";

			/// <summary>
			/// Has the same value as UnitMode.MINIMUM_SCALE but is a separate constant, so changing
			/// one leaves the other as it is.
			/// </summary>
			public const float MINIMUM_SCALE = 0.0001f;

			public const int FONT_HEIGTH = 12;

			public const float RADIUS_MULTIPLIER = 10;

			/// <summary>
			/// This menu path and the About menu path share one top-level menu.
			/// </summary>
			public const string SETTINGS_MENU_ITEM_PATH = "Evmera/Settings";

			public const string CONFIGURATION = "configuration";

			public const string RATIO = "ratio";

			/// <summary>
			/// The value is kept exactly as written because it is compared as a string.
			/// </summary>
			public const string TAGS = "tagsIndexies";

			public const string LOCATION = "location";

			public const string RADIUS = "radius";

			public const string BEND_AXIS = "bendAxis";

			public const string MATCH = "matchWidthOrHeight";

			public const string BEND = "bend";

			public const string ALL_FIELDS_SET = "allFieldsSet";

			public const string SIZE = "size";

			public const string CONCAVE_OR_CONVEX = "concaveOrConvex";

			public const string SETTINGS_TITLE = "Settings";

			public const string RATIO_GUI = "Ratio";

			public const string BENDING_GUI = "SmartBend™";

			public const string BEND_GUI = "Bend";

			public const string BEND_AXIS_GUI = "Bend Axis";

			public const string RADIUS_GUI = "Radius";

			public const string PROPORTIONS_GUI = "Proportions";

			public const string SIZE_GUI = "Size";

			/// <summary>
			/// Ends with the same characters as TOOLTIP_ICON, and BENDING_GUI with those of
			/// TRADEMARK_CODE. Both are written inline rather than built from those constants.
			/// </summary>
			public const string CONFIGURATION_GUI = "SceneContext™ ⓘ";

			public const string MATCH_GUI = "Match";

			public const string HEIGHT_GUI = "Height";

			public const string WIDTH_GUI = "Width";

			public const string CONCAVE_OR_CONVEX_GUI = "Direction";

			public const string SET_ALL_FIELDS_MESSAGE = "Please fill in all fields";

			public const string BASE_SETTING_TITLE = "Base Settings";

			public const string EVMERA_COMPANY = "Evmera AB";

			public const string DEBUG_SETTING_TITLE = "ImpViz™";

			public const string TOOLTIP_ICON = " ⓘ";

			public const string TRADEMARK_CODE = "™";

			/// <summary>
			/// Tooltip text shown beside its label in the settings window.
			/// </summary>
			public const string SCENE_CONTEXT_TOOL_TIP = "Fill in the context tags below to optimize your ad relevancy and to maximize your eCPM ad revenue.";

			public const string LOCATION_TOOL_TIP = "Select one or several of the available locations.";

			public const string SIZE_TOOL_TIP = "An estimated size of your ad unit relative to your virtual world. L could be a large billboard. M could be a film poster. S could be a label on a can.";

			public const string APPLICATION_KEY_LABEL = "Application KEY";

			public const string ENVIRONMENT_LABEL = "Environment";

			public const string PLATFORM_LABEL = "Application Platform";

			public const string PLATFORM_DESC = "Evmera Virtual Reality Advertising Platform";

			public const string ABOUT_US_MENU_ITEM_PATH = "Evmera/About";
			public const string ABOUT_TITLE = "About";
		}
	}
}
