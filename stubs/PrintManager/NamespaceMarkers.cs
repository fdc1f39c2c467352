// Stand-in for the host print manager's services namespace (CD.PrintManager.Services): the brick imports it but calls
// nothing in it, so it holds only the type that makes the namespace exist.
namespace CD.PrintManager.Services
{
    internal static class NamespaceMarker
    {
    }
}
