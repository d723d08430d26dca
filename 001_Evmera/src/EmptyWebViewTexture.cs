namespace Evmera
{
    /// <summary>
    /// For platforms without a web view: renders nothing and its texture stays null.
    /// </summary>
    internal sealed class EmptyWebViewTexture : WebViewTexture
    {
        public EmptyWebViewTexture() : base(string.Empty, string.Empty, 0, 0)
        {
        }

        public override void Update()
        {
        }

        public override void Render()
        {
        }

        public override void Destroy()
        {
        }
    }
}
