// Stand-in for the host framework's ArchitectureLayer.Architecture.KernelConstants namespace:
// the brick imports it but calls nothing in it, so it holds only the type that makes the namespace exist.
namespace ArchitectureLayer.Architecture.KernelConstants
{
    internal static class NamespaceMarker
    {
    }
}
