/*
 * Interfaces for the platform-specific services: the iOS web view, the web-view texture, VR
 * settings queries and sending web requests. The IntPtr returned by Open or Create is the native
 * handle that the other methods of the same interface take.
 */
using System;

using UnityEngine;

namespace Evmera.PlatformSpecific
{
	public interface IIOSWebView
	{
		IntPtr Open(string gameObject, string url, string path);

		void Close(IntPtr nativeInstance);

		void LoadURL(IntPtr instance, string url);

		void SetVisibility(IntPtr nativeInstance, bool visible);
	}

	public interface IIOSWebViewTexture
	{
		IntPtr Create(int width, int height, string gameObjectName);

		IntPtr GetTexturePointer(IntPtr instance);

		void UpdateTexture(IntPtr instance, string eventId);

		void LoadHTML(IntPtr instance, string html);

		/// <summary>
		/// Takes the handle returned by Create.
		/// </summary>
		void Destroy(IntPtr instance);
	}

	public interface IVRSettings
	{
		bool IsEnabled();

		string GetModel();
	}

	public interface IWebRequest
	{
		AsyncOperation Send(UnityEngine.Networking.UnityWebRequest request);

		bool IsError(UnityEngine.Networking.UnityWebRequest request);
	}
}
