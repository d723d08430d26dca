// Stand-in for the UXTools utility package: the app only imports its namespace.
namespace UXTools.Utils
{
    internal static class Namespace { }
}
