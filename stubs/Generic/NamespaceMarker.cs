// Stand-in for the host generic tool library's namespace (Generic.Tools): the brick imports it but calls nothing
// in it, so it holds only the type that makes the namespace exist.
namespace Generic.Tools
{
    internal static class NamespaceMarker
    {
    }
}
