// Stand-in for the host framework's ArchitectureLayer.Exceptions, .Indexers, .Serialization and .Tools namespaces:
// the brick imports them but calls nothing in them, so each holds only the type that makes the namespace exist.
namespace ArchitectureLayer.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace ArchitectureLayer.Indexers
{
    internal static class NamespaceMarker
    {
    }
}

namespace ArchitectureLayer.Serialization
{
    internal static class NamespaceMarker
    {
    }
}

namespace ArchitectureLayer.Tools
{
    internal static class NamespaceMarker
    {
    }
}
