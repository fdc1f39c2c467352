// Stand-in for the host common tool library's logs namespace (CommonTools.Logs): the brick imports it but calls
// nothing in it, so it holds only the type that makes the namespace exist.
namespace CommonTools.Logs
{
    internal static class NamespaceMarker
    {
    }
}
