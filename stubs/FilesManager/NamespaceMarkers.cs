// Stand-in for the host files manager library's namespaces (FilesManager.Architecture, FilesManager.XML_management):
// the brick imports them but calls nothing in them, so they hold only the types that make the namespaces exist.
namespace FilesManager.Architecture
{
    internal static class NamespaceMarker
    {
    }
}

namespace FilesManager.XML_management
{
    internal static class NamespaceMarker
    {
    }
}
