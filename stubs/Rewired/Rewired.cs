// Stand-in for the Rewired input package: the app only imports its namespace (input goes elsewhere).
namespace Rewired
{
    internal static class Namespace { }
}
