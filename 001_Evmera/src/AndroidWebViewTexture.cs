/*
 * Wraps a Java plugin object that renders HTML off-screen and exposes its frame as a GL texture
 * id. The constructor builds the plugin, then wraps that id in an external Texture2D. LoadHTML and
 * Update go to the plugin, Render re-points the texture at the plugin's current id each frame, and
 * Destroy ends the plugin.
 */
using System;
using UnityEngine;

namespace Evmera
{
    /// <summary>
    /// Renders HTML through the Android web-view plugin, which draws into an external texture and
    /// sends page events to the game object by name.
    /// </summary>
    internal sealed class AndroidWebViewTexture : WebViewTexture
    {
        private const string PLUGIN_CLASS_NAME = "webview.WebViewTexturePlugin";

        private AndroidJavaObject plugin;

        public AndroidWebViewTexture(string id, string gameObjectName, int width, int height)
            : base(id, gameObjectName, width, height)
        {
            plugin = new AndroidJavaObject(PLUGIN_CLASS_NAME, id, gameObjectName, width, height);
            // The plugin must exist first, since TexturePointer asks it for the texture id.
            texture = Texture2D.CreateExternalTexture(width, height, TextureFormat.RGBA32, false, false, TexturePointer());
        }

        public override void LoadHTML(string data, string eventId)
        {
            base.LoadHTML(data, eventId);
            plugin.Call("loadHTML", data, eventId);
        }

        public override void Update()
        {
            plugin.Call("update", eventId);
        }

        public override void Render()
        {
            texture.UpdateExternalTexture(TexturePointer());
        }

        public override void Destroy()
        {
            plugin.Call("destroy");
            // Dispose comes after the destroy call because it releases the Java reference, after
            // which nothing more can be called on it.
            plugin.Dispose();
        }

        private IntPtr TexturePointer()
        {
            return new IntPtr(plugin.Call<int>("getTextureId"));
        }
    }
}
