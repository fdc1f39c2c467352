// Stand-in for the host console simulation library's namespace (ConsoleSimulation): the brick imports it but calls
// nothing in it, so it holds only the type that makes the namespace exist.
namespace ConsoleSimulation
{
    internal static class NamespaceMarker
    {
    }
}
