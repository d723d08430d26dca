/*
 * Enumerates clickable buttons and the kinds of surface that receive clicks.
 */
namespace Evmera.Communication
{
	internal enum ClickButtonType
	{
		VIDEO_CLOSE,
		WEB_VIEW_INSTALL,
		WEB_VIEW_CLOSE
	}

	internal enum ClickType
	{
		ON_IMAGE,
		ON_VIDEO,
		ON_BUTTON
	}
}
