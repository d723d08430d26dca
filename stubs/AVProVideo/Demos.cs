// Stand-in for AVPro Video's demo scripts: the app only imports their namespace.
namespace RenderHeads.Media.AVProVideo.Demos
{
    internal static class Namespace { }
}
