// Stand-in for the host framework's kernel interfaces (KernelInterfaces.Architecture, KernelInterfaces.Tools):
// the user level the kernel keeps; the Tools namespace is only imported.
namespace KernelInterfaces.Architecture
{
    /// <summary>
    /// Level of the user of the application.
    /// </summary>
    public enum UserLevel
    {
        APPLICATIVE_OBSERVER_ON_ACCESIT,
        APPLICATIVE_OPERATOR,
        APPLICATIVE_MAINTENANCE,
        APPLICATIVE_ENGINEERING,
        Administrator
    }
}

namespace KernelInterfaces.Tools
{
    internal static class NamespaceMarker
    {
    }
}
